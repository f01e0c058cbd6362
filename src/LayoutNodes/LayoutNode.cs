/*
 * Base for layout nodes: Position is relative to the parent, mSize is set by each subclass's
 * Layout, and mRect holds the global rectangle that ComputeRect stores during position extraction.
 * Card sizes are read from the shared card object cache.
 */
using Netrunner.Cards;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LayoutNodes
{
   public abstract class LayoutNode
   {
      public Vector3 Position;
      protected Vector2 mSize;
      private Rect mRect;
      public Vector2 GetSize() { return mSize; }
      public Rect GetRect() { return mRect; }
      protected void ComputeRect(Vector2 globalPos)
      {
         mRect = new Rect(globalPos, mSize);
      }

      protected float CardWidth(Netrunner.Client.ClientCardInstance instance)
      {
         return DisplayState.sCardObjectCache.GetCardObject(instance).GetRect().width;
      }

      protected float CardHeight(Netrunner.Client.ClientCardInstance instance)
      {
         return DisplayState.sCardObjectCache.GetCardObject(instance).GetRect().height;
      }
   }
}
