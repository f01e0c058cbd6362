/*
 * Lets one side look at cards. The cards are recorded under the ability activation id for that
 * side, and the visibility override is set for that side alone.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class LookAtCardEffect : RulesEffect
    {
        List<CardInstance> mTargets;
        PlayerSide mPlayerSide;

        public LookAtCardEffect(CardInstance target, PlayerSide playerside) : this(new List<CardInstance>() { target }, playerside)
        {
        }

        public LookAtCardEffect(List<CardInstance> targets, PlayerSide playerside)
        {
            mPlayerSide = playerside;
            mTargets = targets;
        }
        public override void OnActivate()
        {
            // The AI needs to know what cards were looked at.
            Dictionary<int, List<CardInstance>> lookedAtDictionary = mPlayerSide == PlayerSide.Corporation ? 
              mGameSession.GameState.CorpLookedAt : mGameSession.GameState.RunnerLookedAt;

            // Dictionary.Add throws if this activation id already has an entry, so each activation
            // can store one look. The stored list is a copy.
            lookedAtDictionary.Add(AbilitySource.AbilityActivationId, mTargets.ToList());

            foreach (CardInstance card in mTargets)
            {
                mGameSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
                // The override for the side that is not looking is set to false, which clears any
                // earlier override it had.
                card.CorpVisibilityOverride = mPlayerSide == PlayerSide.Corporation;
                card.RunnerVisibilityOverride = mPlayerSide == PlayerSide.Runner;
            }
        }
    }
}
