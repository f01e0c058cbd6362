/*
 * Limits on what a zone may hold, from unrestricted to only upgrades or ice.
 */
namespace Netrunner.Ai
{
	public enum ZoneRestriction
	{
		Unrestricted,
		OnlyUpgrades,
		OnlyIce,
		UpgradesOneAssetOrAgenda
	}
}
