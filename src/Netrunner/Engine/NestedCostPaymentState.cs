/*
 * Progress of a nested cost payment: waiting, chose to pay, declined, or paid.
 */
namespace Netrunner.Engine
{
	public enum NestedCostPaymentState
	{
		WaitingForDecision,
		ChoseToPay,
		DeclinedToPay,
		Paid
	}
}
