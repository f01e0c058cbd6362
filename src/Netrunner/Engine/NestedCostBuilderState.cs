/*
 * Which branch of a nested cost is being built: if paid or if not.
 */
namespace Netrunner.Engine
{
	public enum NestedCostBuilderState
	{
		None,
		ConstructingIfPaid,
		ConstructingIfNotPaid
	}
}
