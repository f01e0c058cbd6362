/*
 * Holds a parsed true or false; only Bool is overridden, so every other accessor throws.
 */
namespace QuickJSON
{
   public class JSONBool : JSONValue
   {
      private bool mValue;

      public JSONBool(bool value)
      {
         mValue = value;
      }

      public override bool Bool
      {
         get { return mValue; }
      }
   }
}
