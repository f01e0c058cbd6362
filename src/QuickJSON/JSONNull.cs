/*
 * Stands for JSON null; it overrides nothing, so its accessors and TryGet helpers throw.
 */
namespace QuickJSON
{
   public class JSONNull : JSONValue
   {
   }
}
