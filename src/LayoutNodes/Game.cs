/*
 * Stacks the corporation and runner areas vertically, with the play area and extra access pile in
 * a left column beside them. Layout runs every child's Layout first because positions depend on
 * child sizes, and the viewing side decides which area comes first. ExtractPositions then gathers
 * card positions from all children into one new dictionary on each call.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LayoutNodes
{
   public class Game : LayoutNode
   {
      public CorpArea CorpArea = new CorpArea();
      public RunnerArea RunnerArea = new RunnerArea();
      public PlayArea PlayArea = new PlayArea();
      public DumbPiledLayout ExtraAccess = new DumbPiledLayout(0.1f);

      public void Layout(PlayerSide side)
      {
         CorpArea.Layout(side);
         RunnerArea.Layout(side);
         PlayArea.Layout();
         ExtraAccess.Layout();

         PlayArea.Position.x = 0;
         ExtraAccess.Position.x = 0;

         // Left column width plus a 0.25 gap; both areas start to the right of it.
         var spaceForSteal = Mathf.Max(PlayArea.GetSize().x, ExtraAccess.GetSize().x) + 0.25f;
         CorpArea.Position.x = spaceForSteal;
         RunnerArea.Position.x = spaceForSteal;

         if (side == PlayerSide.Corporation)
         {
            var height = CorpArea.GetSize().y + 1.0f + RunnerArea.GetSize().y; // 1 for the icepiece
            var bonusSpace = 0f;
            // Pads the gap between the areas so the total height is at least 6.5. Example: areas
            // of height 3 and 2 give 6, so 0.5 is added, the second area starts at 4.5 and mSize.y
            // is 6.5.
            if (height < 6.5f) bonusSpace = 6.5f - height;

            CorpArea.Position.y = 0;
            RunnerArea.Position.y = CorpArea.Position.y + CorpArea.GetSize().y + 1.0f + bonusSpace;

            ExtraAccess.Position.y = CorpArea.Position.y;

            PlayArea.Position.y = CorpArea.Position.y + CorpArea.GetSize().y + 0.2f;
            mSize.y = RunnerArea.Position.y + RunnerArea.GetSize().y;
         }
         else // Runner
         {
            var height = RunnerArea.GetSize().y + 1.0f + CorpArea.GetSize().y; // 1 for the icepiece
            var bonusSpace = 0f;
            if (height < 6.5f) bonusSpace = 6.5f - height;

            RunnerArea.Position.y = 0;
            CorpArea.Position.y = RunnerArea.Position.y + RunnerArea.GetSize().y + 1.0f + bonusSpace;

            // In the runner view the pile ends level with CorpArea's far edge (its y plus its
            // height), and the play area stacks before it with a 0.2 gap.
            ExtraAccess.Position.y = CorpArea.Position.y + CorpArea.GetSize().y - ExtraAccess.GetSize().y;

            PlayArea.Position.y = CorpArea.Position.y + CorpArea.GetSize().y - ExtraAccess.GetSize().y - PlayArea.GetSize().y - 0.2f;
            mSize.y = CorpArea.Position.y + CorpArea.GetSize().y;
         }
         mSize.x = Mathf.Max(RunnerArea.GetSize().x, CorpArea.GetSize().x) + spaceForSteal;
      }

      public Dictionary<int, Vector3> ExtractPositions(PlayerSide side)
      {
         var dict = new Dictionary<int, Vector3>();
         CorpArea.ExtractPositions(dict, side);
         // CorpArea adds its own Position internally, while the others get zero as their parent,
         // so Game's own Position is never added to any card position.
         RunnerArea.ExtractPositions(Vector3.zero, dict);
         PlayArea.ExtractPositions(Vector3.zero, dict);
         ExtraAccess.ExtractPositions(Vector3.zero, dict);
         ComputeRect(Position);
         return dict;
      }

   }
}
