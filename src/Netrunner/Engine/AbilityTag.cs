/*
 * Tags marking ability kinds: icebreaking, pump, two Basic_ tags and Dev_Wish.
 */
namespace Netrunner.Engine
{
	public enum AbilityTag
	{
		Icebreaking,
		Pump,

		Basic_ShakeTag,
		Basic_TagTrash,

		Dev_Wish,
	}
}
