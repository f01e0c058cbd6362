/*
 * Answers a card-choice request for the AI by asking GetBestCardsChoiceOrNull for a ranked list
 * and trimming it to the request's bounds. The ability data handed to the chooser comes from the
 * running ExecutionContext, or is built from the pending action of an ActionProcedure; any other
 * state machine yields null data. A null response means the AI offers no answer.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;
using System.Linq;
using System;

namespace Netrunner.Ai
{
    partial class CardStrategyHints
    {
        public ChooseCardsResponse GetBestChooseCardsResponseOrNull(CGameState gameState, RulesStateMachine rulesStateMachine, ChooseCardsRequest ccr)
        {
            // Requests with constraints, or that allow duplicates, are not handled and get null.
            if (ccr.Constraints != null || ccr.AllowDuplicates)
            {
                return null;
            }

            List<CardInstance> choiceCards = new List<CardInstance>();

            // Option ids that do not resolve to a card instance are dropped.
            foreach (int instanceId in ccr.OptionIds)
            {
                CardInstance ci = gameState.GetInstanceFromId(instanceId);

                if (ci != null)
                {
                    choiceCards.Add(ci);
                }
            }

            List<int> chosenCardIds = new List<int>();

            List<CardInstance> returnCards;

            ExecutionContext ec = rulesStateMachine as ExecutionContext;
            AbilityInvocationData data = null;

            if (ec != null)
            {
                data = ec.AbilityActivation?.Data;
            }
            else
            {
                ActionProcedure ap = rulesStateMachine as ActionProcedure;

                if (ap != null)
                {
                    // Fresh data whose source card is set to the pending action's first card.
                    data = new AbilityInvocationData(gameState, gameState.HACK_GetTimingEngine());
                    data.SourceCard = ap.PendingAction.Card1;
                }
            }

            returnCards = GetBestCardsChoiceOrNull(gameState, choiceCards, data, ccr.Reason);

            if (returnCards == null)
            {
                return null;
            }

            // Any returned card outside the offered options throws, naming the source card when
            // one is known.
            if (returnCards.Any((bc) => { return !ccr.OptionIds.Contains(bc.InstanceID); }))
            {
                throw new Exception(string.Format("Invalid card(s) returned for choice: [{0}] from [{1}] during {2}", string.Join(", ", returnCards.Select((bc) => { return bc.InstanceID; })), string.Join(", ", ccr.OptionIds), data?.SourceCard));
            }

            // Takes the returned cards in order up to MaxToChoose. If that still falls short of
            // MinToChoose, it asks again with the chosen cards removed. If the chooser gives up
            // (null) or runs out of cards before MinToChoose, the whole response becomes null.
            while (returnCards.Count > 0 && chosenCardIds.Count < ccr.MaxToChoose)
            {
                while (chosenCardIds.Count < ccr.MaxToChoose && returnCards.Count > 0)
                {
                    CardInstance chosenCard = returnCards[0];
                    chosenCardIds.Add(chosenCard.InstanceID);
                    // Removing the pick from choiceCards keeps it out of any re-ask below.
                    choiceCards.Remove(chosenCard);
                    returnCards.RemoveAt(0);
                }

                if (chosenCardIds.Count < ccr.MinToChoose)
                {
                    returnCards = GetBestCardsChoiceOrNull(gameState, choiceCards, data, ccr.Reason);
                }

                if (returnCards == null)
                {
                    return null;
                }
            }

            // Reached when the chooser returned an empty list before MinToChoose was met.
            if (chosenCardIds.Count < ccr.MinToChoose)
            {
                return null;
            }

            return new ChooseCardsResponse { ChosenCards = chosenCardIds };
        }
    }
}
