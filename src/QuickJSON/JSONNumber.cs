using System.Globalization;

namespace QuickJSON
{
   public class JSONNumber : JSONValue
   {
      private double mValue;

      /// <summary>
      /// Takes the number's text as the tokenizer found it, e.g. "-1.5e3".
      /// </summary>
      public JSONNumber(string text)
      {
         mValue = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
      }

      public double Double
      {
         get { return mValue; }
      }
   }
}
