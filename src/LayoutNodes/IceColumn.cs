/*
 * Stacks a server's card groups in one column 0.1 apart; the column is as wide as the widest group
 * (0 when empty) and as high as the summed heights and gaps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LayoutNodes
{
   public class IceColumn : LayoutNode
   {
      public List<CardGroup> Cards = new List<CardGroup>();

      public void Layout(PlayerSide side)
      {
         var ypos = 0f;

         IEnumerable<CardGroup> all = Cards;
         // The runner view reverses the order and puts each gap after a group instead of before
         // it. Example: heights 1.0 and 1.2 give y 0.1 and 1.2 for the corp, and 1.3 and 0 for the
         // runner; both total 2.4.
         if (side == PlayerSide.Runner)
         {
            all = Cards.Reverse<CardGroup>();
         }

         foreach (var cardGroup in all)
         {
            if (side == PlayerSide.Corporation)
            {
               ypos += 0.1f;
            }
            
            cardGroup.Layout();
            cardGroup.Position = new Vector3(0, ypos, 0);

            ypos += cardGroup.GetSize().y;
            if (side == PlayerSide.Runner)
            {
               ypos += 0.1f;
            }
         }
         mSize = new Vector2(Cards.Select(cg => cg.GetSize().x).DefaultIfEmpty().Max(), ypos);
      }

      public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
      {
         var pos = parentPos + Position;
         foreach (var cardGroup in Cards)
         {
            cardGroup.ExtractPositions(pos, dictionary);
         }
      }
   }
}
