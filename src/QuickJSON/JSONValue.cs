using System;

namespace QuickJSON
{
   /// <summary>
   /// A parsed JSON value. Reading a member the value's kind does not have throws, except the key
   /// indexer and the TryGet helpers, which give null or the default for a missing key.
   /// </summary>
   public abstract class JSONValue
   {
      public virtual int Count
      {
         get { throw new InvalidOperationException(GetType().Name + " has no elements"); }
      }

      public virtual JSONValue this[int index]
      {
         get { throw new InvalidOperationException(GetType().Name + " is not an array"); }
      }

      public virtual JSONValue this[string key]
      {
         get { throw new InvalidOperationException(GetType().Name + " is not an object"); }
      }

      public virtual string String
      {
         get { throw new InvalidCastException(GetType().Name + " is not a string"); }
      }

      public virtual bool Bool
      {
         get { throw new InvalidCastException(GetType().Name + " is not a bool"); }
      }

      public string TryGetStringProperty(string key, string defaultValue)
      {
         var value = this[key] as JSONString;
         return value != null ? value.String : defaultValue;
      }

      public int TryGetIntProperty(string key, int defaultValue)
      {
         return TryGetNullableIntProperty(key) ?? defaultValue;
      }

      public int? TryGetNullableIntProperty(string key)
      {
         var value = this[key] as JSONNumber;
         if (value == null) return null;
         return (int)value.Double;
      }
   }
}
