/*
 * Fixed sizes and gaps for laying out cards, all in one unit where a card is 1 wide.
 */
namespace LayoutNodes
{
	internal static class LayoutConstants
	{
		/// <summary>
		/// With CardWidth at 1, this gives cards a 1.2 to 1 height-to-width ratio, and the paddings
		/// below are fractions of a card width.
		/// </summary>
		public const float CardHeight = 1.2f;

		public const float CardWidth = 1f;

		public const float PaddingBetweenServers = 0.3f;

		public const float PaddingBetweenIce = 0.1f;

		public const float DefaultZonePadding = 0.1f;

		public const float RigPadding = 0.1f;

		public const float NeutralZone = 1f;

		public const float DiscardSplay = 0.05f;

		public const float PlayZoneAndMainAreaPadding = 0.25f;

		public const float MinRemoteRootSize = 1f;
	}
}
