/*
 * Shuffles one zone through the rules interface when the effect resolves.
 */
namespace Netrunner.Engine
{
    public class ShuffleEffect : RulesEffect
    {
        CardInstanceZoneType mZoneToShuffle;
        public ShuffleEffect(CardInstanceZoneType zone)
        {
            mZoneToShuffle = zone;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.Shuffle(mZoneToShuffle);
        }
    }
}
