/*
 * Lays out the runner's heap, identity, rig and score area relative to this node, then reports
 * their global card positions and placeholder rectangles for the heap and the stack. Identity has
 * no initializer, so it must be assigned before Layout or ExtractPositions is called.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LayoutNodes
{
   public class RunnerArea : LayoutNode
   {
      public Heap Heap = new Heap();
      public Rig Rig = new Rig();
      public DumbHorizontalLayout ScoreArea = new DumbHorizontalLayout(0);
      public Rect StackPlaceholderLocation;
      public Rect HeapPlaceholderLocation;
      public CardGroup Identity;

      public void Layout(PlayerSide side)
      {
         Heap.Layout(side);
         Rig.Layout(side);
         ScoreArea.Layout();
         Identity.Layout();

         Heap.Position.x = 0;
         var heapWidth = Heap.Position.x + Heap.GetSize().x + 0.1f;
         // Leaves a 1-wide slot between the heap and the identity for the stack placeholder.
         // Example: a heap width of 1 puts the slot at 1.1 and the identity at 2.2.
         Identity.Position.x = heapWidth + 1f + 0.1f;
         Rig.Position.x = 0;

         var rigWidth = Rig.GetSize().x;

         var rigHeight = Rig.GetSize().y;

         var identityHeight = 1f;

         // The identity row is treated as 1 high; the runner view puts that row at 0 with the rig
         // after it, and the corp view does the reverse.
         Rig.Position.y = side == PlayerSide.Runner? identityHeight + 0.1f : 0;

         var heapPos = side == PlayerSide.Runner ? 0 : rigHeight + 0.1f;

         Heap.Position.y = heapPos;
         Identity.Position.y = heapPos;

         var identityWidth = Identity.Position.x + Identity.GetSize().x;

         ScoreArea.Position.x = Mathf.Max(rigWidth, identityWidth) + 0.1f;
         
         mSize.y = Rig.GetSize().y + identityHeight + 0.1f;
         mSize.x = ScoreArea.Position.x + ScoreArea.GetSize().x; 
      }

      public void ExtractPositions(Vector3 parentPos, System.Collections.Generic.Dictionary<int, Vector3> dictionary)
      {
         var pos = parentPos + Position;
         Identity.ExtractPositions(pos, dictionary);
         Heap.ExtractPositions(pos, dictionary);
         Rig.ExtractPositions(pos, dictionary);
         ScoreArea.ExtractPositions(pos, dictionary);

         ComputeRect(pos);

         HeapPlaceholderLocation = new Rect(pos.x + 0, pos.y + Heap.Position.y, 1, 1);
         StackPlaceholderLocation = new Rect(pos.x + Heap.GetSize().x + 0.1f, pos.y + Heap.Position.y, 1, 1);
      }
   }
}
