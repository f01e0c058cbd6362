/*
 * Why cards are requested: install trash, effect cost, search, targets or EotDiscard.
 */
namespace Netrunner.Protocol
{
	public enum ChooseCardsRequestReason
	{
		None,
		InstallTrash,
		EffectCost,
		Search,
		ChooseTargets,
		EotDiscard,
	}
}
