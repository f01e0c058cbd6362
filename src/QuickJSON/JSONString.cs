/*
 * Holds a parsed string; TryGetStringProperty reads values of this kind only, and gives its
 * default for any other.
 */
namespace QuickJSON
{
   public class JSONString : JSONValue
   {
      private string mValue;

      public JSONString(string value)
      {
         mValue = value;
      }

      public override string String
      {
         get { return mValue; }
      }
   }
}
