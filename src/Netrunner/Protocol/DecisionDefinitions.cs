using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Protocol
{
    /// <summary>
    /// CardId stays -1 unless a card-based source sets it.
    /// </summary>
    public class CreditSource
    {
        public CreditSourceType Type;
        public int Amount;
        public int CardId = -1; // if type is from card, one off source. cannot be used for future clicks.
    }

    /**
     * Constraints for choosing cards...i.e. choose 3 cards among the options, where 2 must have value 0 (or an agenda)
     */
    public class WeightedConstraint
    {
        public string Category;
        public List<int> Weights; // Weights is same length as option ids. This allows us to give the client a lot of information about all options the player has.
        public int MinimumSum;
        public int MaximumSum;
    }

    /// <summary>
    /// The base accepts any response. Subclasses override this to validate the response type and
    /// its contents.
    /// </summary>
    public class DecisionRequest
    {
        public PlayerSide DecidingPlayer;

        public virtual bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            // Determine whether this decision is satisfied by a response
            return true;
        }
    }

    [Serializable]
    public class AvailableActionsRequest : DecisionRequest // A list of availableActions exactly as the mother server would send them down
    {
        public List<AvailableActionModel> Actions;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            AvailableActionsResponse response = baseResponse as AvailableActionsResponse;
            // Rejects null and other response types. A match uses AvailableActionModel.AreEqual
            // rather than reference equality.
            return response != null && Actions.Any(a => AvailableActionModel.AreEqual(a, response.ChosenAction));
        }
    }

    [Serializable]
    public class ChooseCardsRequest : DecisionRequest
    {
        public ChooseCardsRequestReason Reason;
        public List<int> OptionIds;
        public int MinToChoose;
        public int MaxToChoose;
        public bool AllowDuplicates;
        public List<WeightedConstraint> Constraints; // For advanceables. choose cards but it conforms to some combination of constraints (mutually exclusive...i.e. two 0s rule)

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            ChooseCardsResponse response = baseResponse as ChooseCardsResponse;

            if (response == null)
            {
                return false;
            }
            // Both bounds are inclusive.
            bool SatisfiesCardCount = response.ChosenCards.Count >= MinToChoose && !(response.ChosenCards.Count > MaxToChoose);
            bool SatisfiesOptions = !response.ChosenCards.Any(c => !OptionIds.Contains(c));
            // Without AllowDuplicates, an id may be chosen as often as it appears in OptionIds.
            // With OptionIds [5, 5, 7], 5 may be chosen twice and 7 once.
            bool SatisfiesDuplicates = AllowDuplicates || response.ChosenCards.Distinct().All(distinctId => response.ChosenCards.Count(i => i == distinctId) <= OptionIds.Count(i => i == distinctId));

            // Satisfied all constraints
            var chosenIndices = response.ChosenCards.Select(id => OptionIds.IndexOf(id)).ToList();
            // Weights are only read once every id is a valid option, since index -1 would throw. A
            // failed constraint returns false before the other checks are combined.
            if (Constraints != null && SatisfiesOptions)
            {
                foreach (var constraint in Constraints)
                {
                    // With weights [0, 1, 1] and choices at indices 0 and 2, the sum is 1, which
                    // must lie within [MinimumSum, MaximumSum].
                    var weight = chosenIndices.Select(index => constraint.Weights[index]).Sum();
                    if (weight < constraint.MinimumSum || weight > constraint.MaximumSum)
                    {
                        return false;
                    }
                }
            }

            return SatisfiesCardCount && SatisfiesOptions && SatisfiesDuplicates;
        }
    }

    [Serializable]
    public class TrashDecisionRequest : DecisionRequest
    {
        public bool CanTrash;
    }

    [Serializable]
    public class JackOutOrContinueDecisionRequest : DecisionRequest
    {
        public bool CanJackOut;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            var response = baseResponse as JackOutOrContinueDecisionResponse;
            // Continuing is always accepted. Jacking out is accepted only when CanJackOut is set.
            var shouldBeTrue = response != null && (response.Choice != JackOutDecision.JackOut || CanJackOut);

            return shouldBeTrue;
        }
    }

    [Serializable]
    public class NumericDecisionRequest : DecisionRequest
    {
        public int Minimum; // Min credits can be at this decision
        public int Maximum; // This is actually the MAXIMUM credits! not maximum to spend!
        public int MaxRunnerLinkIfTracing; // Not restricting. This is only used if a trace is about to happen. The runner can enter -1 to continue without printing a number.
    }

    /**
     * Used for
     *  - yes/no
     *  - choosing between strange credits/scavenge
     */
    [Serializable]
    public class SelectSimpleOptionRequest : DecisionRequest
    {
        public List<string> Options;
        public List<bool> EnabledOptions;
        public int Minimum; // Cant just send ChooseCardsRequest because there is special logic in the choices...ex. focus skills that degrade after use
        public int Maximum; // use 0 to signify no maximum

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            SelectSimpleOptionResponse response = baseResponse as SelectSimpleOptionResponse;

            bool enoughOfThem = response != null && response.ChosenIndices.Count >= Minimum;
            // A Maximum of 0 means no upper limit.
            bool lessThanTheirMax = response != null && (response.ChosenIndices.Count <= Maximum || Maximum == 0);
            // EnabledOptions must be at least as long as Options, because it is indexed by every
            // in-range choice.
            bool allInBound = response != null && response.ChosenIndices.All(i => i >= 0 && i < Options.Count && EnabledOptions[i]);

            return enoughOfThem && lessThanTheirMax && allInBound;
        }
    }

    [Serializable]
    public class SelectSubroutinesRequest : DecisionRequest
    {
        public List<int> Cards;
        public List<List<int>> OptionsPerCard;
        public int Minimum;
        public int Maximum;
        public List<int> MaxBreakSet;
        public int MaxBreaksFromSet;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            var response = baseResponse as SelectSubroutinesResponse;
			// This runs before the null checks. The ?. lets a null response fall through to the
			// rejection below. It caps how many chosen subroutine indices belong to MaxBreakSet.
			if (MaxBreakSet != null && response?.ChosenIndices != null)
			{
				var breakableChosen = response.ChosenIndices.Count(i => MaxBreakSet.Contains(i));
				if (breakableChosen > MaxBreaksFromSet)
				{
					return false;
				}
			}
            if (response == null)
            {
                return false;
            }
            else if (response.ChosenCards == null)
            {
                return false;
            }
            else if (response.ChosenIndices == null)
            {
                return false;
            }
            else if (response.ChosenCards.Count != response.ChosenIndices.Count)
            {
                return false;
            }
            else if (response.ChosenIndices.Count < this.Minimum)
            {
                return false;
            }
            else if (response.ChosenIndices.Count > this.Maximum && this.Maximum != 0)
            {
                return false;
            }
            // ChosenCards and ChosenIndices are parallel: entry i pairs a card with one of its
            // options.
            for(int i = 0; i < response.ChosenIndices.Count; i++)
            {
                int card = response.ChosenCards[i];
                int option = response.ChosenIndices[i];
                int cardIndex = this.Cards.IndexOf(card);
                if(cardIndex == -1)
                {
                    return false;
                }
                // OptionsPerCard is indexed by the card's position in Cards.
                Asserts.True(cardIndex < this.OptionsPerCard.Count, "The cards and options arrays should always be the same length");
                
                if (!this.OptionsPerCard[cardIndex].Contains(option))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [Serializable]
    public class SelectCardNameRequest : DecisionRequest
    {
        public List<string> ProhibitedCardNames; // Things like Exploratory Romp
        public CardType CardTypeRestriction;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
        {
            SelectCardNameResponse response = baseResponse as SelectCardNameResponse;

            if (response == null)
            {
                return false;
            }
            else
            {
                // NAME ISN"T A CARD
                CardInfo cardInfo = gameSession.CardDatabase.GetCardInfoFromName(response.Name);
                if (cardInfo == null)
                {
                    return false;
                }
                else if (cardInfo.Type != this.CardTypeRestriction && this.CardTypeRestriction != CardType.None)
                {
                    return false;
                }
                else // NAME IS PROHIBITED
                {
                    // A null ProhibitedCardNames list prohibits nothing, so ?? yields true.
                    return !ProhibitedCardNames?.Contains(response.Name) ?? true;
                }
            }
        }
    }

    [Serializable]
    public class ChooseCardTypeRequest : DecisionRequest { } // Used for supply chain management

    [Serializable]
    public class SelectServerRequest : DecisionRequest
    {
        public List<int> OptionIds;
        public List<bool> EnabledOptions;
    }
}
