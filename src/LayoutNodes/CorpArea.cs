/*
 * Arranges the corporation's servers in one row (Archives, RnD, HQ, then each remote) 0.3 apart,
 * with a slot for a new remote and then the score area. Layout lays out every child first to learn
 * its size, then places each child relative to this node so that all server roots sit on one
 * horizontal line, mirrored vertically for the runner's view. ExtractPositions must run after
 * Layout, because it reads the placeholder position that Layout stores and adds this node's
 * Position to give global card positions and rectangles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LayoutNodes
{
   public class CorpArea : LayoutNode
   {
      public HQ HQ = new HQ();
      public RnD RnD = new RnD();
      public Archives Archives = new Archives();
      public List<RemoteServer> RemoteServers = new List<RemoteServer>();
      public DumbHorizontalLayout ScoreArea = new DumbHorizontalLayout(0);
      public Rect NewRemotePlaceholder;

      private Vector2 mLocalRemotePlaceholderPos;

      public void Layout(PlayerSide side)
      {
         Archives.Layout(side);
         RnD.Layout(side);
         HQ.Layout(side);
         ScoreArea.Layout();

         foreach (var server in RemoteServers)
         {
            server.Layout(side);
         }

         // ysize is the tallest root among the three central servers, and each extra-ice value is
         // the padding that lifts a shorter root to that line. Example: roots of 1.2, 1.0 and 0.8
         // give ysize 1.2 and padding of 0, 0.2 and 0.4. Remotes get the full ysize as padding.
         var ysize = Mathf.Max(HQ.Root.GetSize().y, RnD.Root.GetSize().y, Archives.Root.GetSize().y);
         var hqExtraIce = ysize - HQ.Root.GetSize().y;
         var rndExtraIce = ysize - RnD.Root.GetSize().y;
         var arcExtraIce = ysize - Archives.Root.GetSize().y;
         var remotesExtraIce = ysize;

         // DefaultIfEmpty makes the remote term 0 + ysize when there are no remotes; the area's
         // height is the tallest server plus its padding.
         var fullheight =
            Mathf.Max(RemoteServers.Select(s => s.GetSize().y).DefaultIfEmpty().Max() + remotesExtraIce,
               HQ.GetSize().y + hqExtraIce,
               RnD.GetSize().y + rndExtraIce,
               Archives.GetSize().y + arcExtraIce);

         // The corp view builds from 0 by adding padding; the runner view starts at fullheight and
         // subtracts each size and padding, so the layout is mirrored.
         var ypos = side == PlayerSide.Corporation? 0: fullheight;
         Archives.Position.y = ypos;
         RnD.Position.y = ypos;
         HQ.Position.y = ypos;
         foreach (var server in RemoteServers)
         {
            server.Position.y = ypos;
         }

         if (side == PlayerSide.Runner)
         {
            Archives.Position.y -= Archives.GetSize().y;
            RnD.Position.y -= RnD.GetSize().y;
            HQ.Position.y -= HQ.GetSize().y;

            foreach (var server in RemoteServers)
            {
               server.Position.y -= server.GetSize().y;
            }
            
            Archives.Position.y -= arcExtraIce;
            RnD.Position.y -= rndExtraIce;
            HQ.Position.y -= hqExtraIce;
            foreach (var server in RemoteServers)
            {
               server.Position.y -= remotesExtraIce;
            }
         }
         else
         {
            Archives.Position.y += arcExtraIce;
            RnD.Position.y += rndExtraIce;
            HQ.Position.y += hqExtraIce;
            foreach (var server in RemoteServers)
            {
               server.Position.y += remotesExtraIce;
            }
         }

         var xpos = 0f;
         Archives.Position.x = xpos;
         xpos += Archives.GetSize().x + 0.3f;

         RnD.Position.x = xpos;
         xpos += RnD.GetSize().x + 0.3f;

         HQ.Position.x = xpos;
         xpos += HQ.GetSize().x + 0.3f;

         foreach (var server in RemoteServers)
         {
            server.Position.x = xpos;
            xpos += server.GetSize().x + 0.3f;
         }

         // The new-remote slot sits just after the last server, including its 0.3 gap.
         mLocalRemotePlaceholderPos = new Vector2(xpos, ypos + remotesExtraIce);

         // Leaves 1 unit for the placeholder slot before the score area.
         xpos += 1;
         ScoreArea.Position.x = xpos;
         xpos += ScoreArea.GetSize().x;

         mSize.x = xpos;
         mSize.y = fullheight;
      }

      public void ExtractPositions(Dictionary<int, Vector3> dictionary, PlayerSide side)
      {
         var pos = Position;
         HQ.ExtractPositions(pos, dictionary);
         RnD.ExtractPositions(pos, dictionary, side);
         Archives.ExtractPositions(pos, dictionary, side);

         ScoreArea.ExtractPositions(pos, dictionary);

         foreach (var server in RemoteServers) server.ExtractPositions(pos, dictionary);

         NewRemotePlaceholder = new Rect(mLocalRemotePlaceholderPos + (Vector2) pos, new Vector2(1.0f, 1.2f));
         ComputeRect(pos);
      }
   }
}
