using System.Collections.Generic;

namespace QuickJSON
{
   /// <summary>
   /// Keeps the members in text order in Elements; a key given twice reads as its last value.
   /// </summary>
   public class JSONObject : JSONValue
   {
      public List<KeyValuePair<string, JSONValue>> Elements = new List<KeyValuePair<string, JSONValue>>();

      private Dictionary<string, JSONValue> mValuesByKey = new Dictionary<string, JSONValue>();

      public void Add(string key, JSONValue value)
      {
         Elements.Add(new KeyValuePair<string, JSONValue>(key, value));
         mValuesByKey[key] = value;
      }

      public override int Count
      {
         get { return Elements.Count; }
      }

      /// <summary>
      /// A missing key gives null.
      /// </summary>
      public override JSONValue this[string key]
      {
         get
         {
            JSONValue value;
            return mValuesByKey.TryGetValue(key, out value) ? value : null;
         }
      }
   }
}
