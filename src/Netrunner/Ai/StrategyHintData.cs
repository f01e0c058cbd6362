/*
 * These classes bundle a game state with the inputs a strategy hint reads: lists of available
 * actions, one chosen action, a card, a server, the options an ability offers, or an icebreaker
 * facing a piece of ice. Each constructor hands the game state, and for the action variants the
 * actions, to a base class and keeps its own extra argument. Most derived properties build a fresh
 * list or wrapper on every read rather than caching it. The card-choice class filters and orders
 * the offered cards by side, type, cost and advancement tokens so a hint can pick one or several.
 */
using System;
using Netrunner.Engine;
using Netrunner.Protocol;
using System.Collections.Generic;
using System.Linq;
using static System.String;

namespace Netrunner.Ai
{
    /// <summary>
    /// The first constructor converts the relevant models to tuples through
    /// GenerateAvailableActionTuplesForState, while the second takes tuples already built. Both
    /// generate the single AvailableActionTuple from its own model, separately from the list.
    /// </summary>
    public class AvailableActionsActionSpecificForPurposeHintData : AvailableActionsHintData, IAvailableActionHintData, ICardSpecificHintData
    {
        public (AvailableActionModel, AvailableAction) AvailableActionTuple { get; }

        public AvailableAction AvailableAction => AvailableActionTuple.Item2;

        public CardInstance ThisCard
        {
            get
            {
                // Reading ThisCard with no action or no Card1 throws.
                // MyFilteredAvailableActionModels reads ThisCard once per model, so it throws too
                // unless the model list is empty.
                if (AvailableAction != null && AvailableAction.Card1 != null)
                {
                    return AvailableAction.Card1;
                }
                throw new Exception("Specific card instance was expected but not passed to strategy hint data");
            }
        }

        public AvailableActionsActionSpecificForPurposeHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActions,
            AvailableActionModel availableActionModel,
            CardStrategyHints.For forPurpose) : base(gameState, CardStrategyHints.GenerateAvailableActionTuplesForState(gameState, relevantActions))
        {
            ForPurpose = forPurpose;
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, availableActionModel);
        }
        
        public AvailableActionsActionSpecificForPurposeHintData(
            CGameState gameState,
            List<(AvailableActionModel, AvailableAction)> availableActionTuples,
            AvailableActionModel availableActionModel,
            CardStrategyHints.For forPurpose) : base(gameState, availableActionTuples)
        {
            ForPurpose = forPurpose;
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, availableActionModel);
        }

        /// <summary>
        /// The available actions of cards with this card's title.
        /// </summary>
        public List<AvailableActionModel> MyFilteredAvailableActionModels =>
            AvailableActionModels.Where(model => GameState.GetInstanceFromId(model.Card1Id)?.Info.Title == ThisCard.Info.Title).ToList();

        /// <summary>
        /// The second argument passed to IsOfType is null. An empty list gives false.
        /// </summary>
        public static bool HasActionOfType(List<AvailableActionModel> availableActionModels, ActionType type)
        {
            return availableActionModels.Any(model => HintFacts.IsOfType(model, null, type));
        }
    }

    public class AvailableActionsServerHintData : AvailableActionsHintData, IServerHintData
    {

        public Server Server { get; }

        public AvailableActionsServerHintData(CGameState gameState, List<AvailableActionModel> relevantActions, Server server) : base(gameState, relevantActions)
        {
            Server = server;
        }
        
    }
    
    public class AvailableActionsCardHintData : AvailableActionsHintData
    {

        /// <summary>
        /// This is a public mutable field rather than a get-only property, so callers can replace
        /// the card after construction.
        /// </summary>
        public Engine.CardInstance CardInstance;
        
        public AvailableActionsCardHintData(CGameState gameState, List<AvailableActionModel> relevantActions, Engine.CardInstance cardInstance) : base(gameState, relevantActions)
        {
            CardInstance = cardInstance;
        }

    }
    
    public class CardSpecificAvailableActionsHintData : AvailableActionsHintData, ICardSpecificHintData
    {  

        public CardInstance ThisCard { get; }
        
        public CardSpecificAvailableActionsHintData(CGameState gameState, List<AvailableActionModel> relevantActions, CardInstance cardInstance) : base(gameState, relevantActions)
        {
            ThisCard = cardInstance;
        }

        /// <summary>
        /// Each read builds a new summary for the side of ThisCard.
        /// </summary>
        public HintCorpSummary CorpHints => new HintCorpSummary(GameState, ThisCard.Info.Side);

        /// <summary>
        /// Wraps the same tuples in the plain base type with Player set to the card's side. Each
        /// read yields a new object, so changing Player on it does not persist.
        /// </summary>
        public AvailableActionsHintData AvailableActionsHintData =>
            new AvailableActionsHintData(GameState, AvailableActionTuples) { Player = ThisCard.Info.Side };
        
    }

    public class AvailableActionsActionHintData : AvailableActionsHintData, IAvailableActionHintData
    {

        public (AvailableActionModel, AvailableAction) AvailableActionTuple { get; }

        public AvailableAction AvailableAction => AvailableActionTuple.Item2;
        
        /// <summary>
        /// Unlike the purpose-specific variant, this type accepts only models and always converts
        /// them through the base constructor.
        /// </summary>
        public AvailableActionsActionHintData(CGameState gameState, List<AvailableActionModel> relevantActions, AvailableActionModel availableActionModel) : base(gameState, relevantActions)
        {
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, availableActionModel);
        }
        
    }
    
    public class CardChoiceForAbilityHintData : AbilityHintData, ICardChoiceHintData
    {

        public List<Engine.CardInstance> CardInstances { get; }
        
        public CardChoiceForAbilityHintData(CGameState gameState, List<Engine.CardInstance> cardInstances, AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            CardInstances = cardInstances;
        }

        /// <summary>
        /// The options on the side of the card whose ability asks for the choice.
        /// </summary>
        public List<CardInstance> FriendlyOptions =>
            CardInstances.Where(card => card.Info.Side == AbilityInvocationData.SourceCard.Info.Side).ToList();

        public HintCommon CommonHints => new HintCommon(this);

        public HintResolutionTimeAction ResolutionTimeAction => new HintResolutionTimeAction(GameState, AbilityInvocationData);

        /// <summary>
        /// Keeps Corp cards with no advancement tokens that HintFacts counts as worth talking
        /// about, dearest first. Costs 2, 5, 0 come out as 5, 2, 0, and equal costs keep their
        /// input order. The list is recomputed on every read.
        /// </summary>
        private List<CardInstance> CorpCardsWorthTalkingAbout =>
            CardInstances.Where(card => card.Info.Side == PlayerSide.Corporation && card.AdvancementTokens == 0 && HintFacts.IsWorthTalkingAbout(card))
                .OrderByDescending(card => card.Info.Cost).ToList();

        /// <summary>
        /// Returns null when no friendly option is an icebreaker.
        /// </summary>
        public CardInstance FirstFriendlyIcebreakerHint() => FriendlyOptions.FirstOrDefault(HintFacts.IsIcebreaker);

        /// <summary>
        /// The Corp cards worth naming first, then the other options, so a minimum can be met.
        /// </summary>
        public List<CardInstance> ChooseEnoughCorpCardsWorthTalkingAbout() =>
            CorpCardsWorthTalkingAbout.Concat(CardInstances.Except(CorpCardsWorthTalkingAbout)).ToList();

        /// <summary>
        /// May be shorter than any required minimum, including empty. The "Enough" variant above
        /// pads with the remaining options instead.
        /// </summary>
        public List<CardInstance> ChooseUpToEnoughCorpCardsWorthTalkingAbout() => CorpCardsWorthTalkingAbout;

        /// <summary>
        /// Only the side and the card type are tested here. Agendas and assets from the other side
        /// qualify whatever their tokens or cost, in input order.
        /// </summary>
        public CardInstance FirstEnemyAgendaOrAssetWorthTalkingAbout() =>
            CardInstances.FirstOrDefault(card => card.Info.Side != AbilityInvocationData.SourceCard.Info.Side &&
                                                 (card.Info.Type == CardType.Agenda || card.Info.Type == CardType.Asset));

        /// <summary>
        /// Both helpers share FirstIceOnThisRun and differ only in the subtype they search for.
        /// </summary>
        public CardInstance FirstSentryToTriggerOnThisRun() => FirstIceOnThisRun(Subtype.Sentry);

        public CardInstance FirstBarrierToTriggerOnThisRun() => FirstIceOnThisRun(Subtype.Barrier);

        /// <summary>
        /// The first option that is ice of the subtype on the server being run, or anywhere when
        /// there is no run.
        /// </summary>
        private CardInstance FirstIceOnThisRun(Subtype subtype) =>
            CardInstances.FirstOrDefault(card => HintFacts.IsIce(card) && card.GetFinalSubtypes().Contains(subtype) &&
                                                 (GameState.CurrentServer == null || GameState.CurrentServer.Ice.Contains(card)));

        /// <summary>
        /// Cheapest first. A count above the number of options returns every option, and a count of
        /// zero or below returns an empty list.
        /// </summary>
        public List<CardInstance> FirstFriendlyCardsToDiscardOrTrash(int count) =>
            FriendlyOptions.OrderBy(card => card.Info.Cost).Take(count).ToList();

        /// <summary>
        /// The source card itself is skipped, so the result is the cheapest other friendly option,
        /// or null if there is none.
        /// </summary>
        public CardInstance FirstFriendlyCardToDiscardOnlyWorkaroundAdditionalCostsExist() =>
            FriendlyOptions.Where(card => card != AbilityInvocationData.SourceCard).OrderBy(card => card.Info.Cost).FirstOrDefault();

        /// <summary>
        /// Despite the singular wording, this returns every friendly option whose IdString differs
        /// from the argument, possibly none.
        /// </summary>
        public List<CardInstance> FirstFriendlyCardsNotEqualToId(string imageCode) =>
            FriendlyOptions.Where(card => card.Info.IdString != imageCode).ToList();

        /// <summary>
        /// No test beyond side is applied, so the first friendly option in input order is chosen,
        /// or null.
        /// </summary>
        public CardInstance FirstFriendlyCardToRemoveTagsFor() => FriendlyOptions.FirstOrDefault();

        /// <summary>
        /// Unlike FirstFriendlyIcebreakerHint, this considers options from either side.
        /// </summary>
        public CardInstance FirstIcebreakerToPumpOrBreak() => CardInstances.FirstOrDefault(HintFacts.IsIcebreaker);

        /// <summary>
        /// Like FirstFriendlyCardToRemoveTagsFor, this takes the first friendly option without
        /// further filtering.
        /// </summary>
        public CardInstance FirstFriendlyCardToCauseTagLoss() => FriendlyOptions.FirstOrDefault();

        /// <summary>
        /// Among installed friendly cards that can be advanced, it picks the one with the most
        /// advancement tokens. With tokens 1 and 3, the card with 3 wins, and it returns null when
        /// none qualify.
        /// </summary>
        public CardInstance FirstFriendlyCardToTheServerToScoreToAdvance() =>
            FriendlyOptions.Where(card => card.IsInstalled() && card.GetFinalCanBeAdvanced())
                .OrderByDescending(card => card.AdvancementTokens).FirstOrDefault();
        
    }
    
    public class SimpleChoiceForAbilityHintData : AbilityHintData, ISimpleChoiceHintData
    {

        /// <summary>
        /// The options are kept exactly as passed, with no filtering or ordering.
        /// </summary>
        public List<(int, string)> SimpleOptions { get; }
        
        public SimpleChoiceForAbilityHintData(CGameState gameState, List<(int, string)> simpleOptions, AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            SimpleOptions = simpleOptions;
        }
        
    }

    public class ServerChoiceForAbilityHintData : AbilityHintData, IServerChoiceHintData
    {

        /// <summary>
        /// The server list is stored by reference, not copied.
        /// </summary>
        public List<Server> Servers { get; }
        
        public ServerChoiceForAbilityHintData(CGameState gameState, List<Server> servers, AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            Servers = servers;
        }
        
    }

    /// <summary>
    /// Pairs one icebreaker with one piece of ice. Every property below reads the current ice or
    /// breaker on each access, so it reflects later changes to the cards.
    /// </summary>
    public class IcebreakerIceHintData : CardStrategyHintData
    {

        /// <summary>
        /// Both fields are public and writable. Reassigning them changes what Subroutines,
        /// Strength, ThisCard and CorpCard report on the next read.
        /// </summary>
        public CardInstance IcebreakerCard;
        public CardInstance IceCard;

        public IcebreakerIceHintData(CGameState gameState, CardInstance icebreakerCard, CardInstance iceCard) : base(gameState)
        {
            IcebreakerCard = icebreakerCard;
            IceCard = iceCard;
        }

        /// <summary>
        /// Uses the final computed subroutines rather than the printed ones, so active effects are
        /// included.
        /// </summary>
        public List<Ability> Subroutines => IceCard.GetFinalSubroutines();

        /// <summary>
        /// The strength the breaker has to match: the ice's current strength.
        /// </summary>
        public HintStrength Strength => new HintStrength { MinimumPossible = IceCard.GetFinalStrength() };

        /// <summary>
        /// ThisCard wraps the breaker and CorpCard wraps the ice. Each read creates a new wrapper
        /// over the shared game state.
        /// </summary>
        public HintCard ThisCard => new HintCard(GameState, IcebreakerCard);

        public HintCard CorpCard => new HintCard(GameState, IceCard);

    }
}
