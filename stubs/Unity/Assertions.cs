// Stand-in for the Unity engine's assertion namespace (no rendering). The sources import the
// namespace but call none of its members; this is its exception type so the namespace exists.
namespace UnityEngine.Assertions
{
	public class AssertionException : System.Exception
	{
		public AssertionException(string message, string userMessage) : base(message + " " + userMessage) { }
	}
}
