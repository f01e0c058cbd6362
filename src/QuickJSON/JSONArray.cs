/*
 * Holds an array's values in parse order; Count and the int indexer override JSONValue's throwing
 * defaults, and an index out of range throws as List does.
 */
using System.Collections.Generic;

namespace QuickJSON
{
   public class JSONArray : JSONValue
   {
      private List<JSONValue> mValues = new List<JSONValue>();

      public void Add(JSONValue value)
      {
         mValues.Add(value);
      }

      public override int Count
      {
         get { return mValues.Count; }
      }

      public override JSONValue this[int index]
      {
         get { return mValues[index]; }
      }
   }
}
