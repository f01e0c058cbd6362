/*
 * Declares the enums that classify card strategy hints, plus a result type whose fields a hint can
 * fill. None of these types carries behaviour. HintResult is a loose bag of fields, so which ones
 * are meaningful depends on the code that filled it.
 */
using System;
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        public enum Drawback
        {
            /// <summary>
            /// None is the zero value, so a default Drawback means no drawback.
            /// </summary>
            None  = 0,
            Discard = 1,
        }

        public enum Uses {
            /// <summary>
            /// Infinite is the zero value and is therefore what an unset Uses holds.
            /// </summary>
            Infinite = 0,
            One,
            HostedCredits
        }

        public enum Timing {
            StartOfTurn = 0,
            ClickAbility,
            PlayEventOrOp,
            Rez,
            Passive
        }

        public enum For
        {
            /// <summary>
            /// NotSpecified is zero and is what CardStrategyHintData assigns on construction. The
            /// later members take consecutive values from 1, so inserting one shifts the value of
            /// every member after it.
            /// </summary>
            NotSpecified = 0,
            CreditEconomyAction = 1,
            CreditEconomyValue,
            SelectTrigger,
            ResolvingAbilityAction,
            Exclude,
            CardsChoice,
            CardEconomyAction,
            CardEconomyValue,
            ServerChoice,
            SimpleChoice,
            DefensiveValue,
            DefensiveAction,
            AdvancementLimit,
            WorthKeeping,
            AdditionalAccessValue,
            AdditionalAccessAction,
            RunAssistance,
            AdditionalRunPotentialAction,
            AdditionalRunPotentialActionValue,
            AdditionalRunPotentialPassiveValue,
            InitialHostedCredits,
            CompatibleIcebreaker,
            ActionInsteadOfRun,
            ActionInsteadOfInstall,
            IcebreakerTutor,
            Obsolete,
            MaxHandSize,
            FastAdvanceNow,
            FastAdvanceLater,
            DamageOperation,
            TagPunishment,
            MCTSGoWide,
            TrashOnAccess,
            ActivateAbility,
            TagOperation,
            OverAdvance,
            WinCondition,
            ScoringUpgrade,
            AbilityUseValue,
            ActivationIsRunSuccess
        }

        public enum Null {
            /// <summary>
            /// Include is the zero value and therefore the default.
            /// </summary>
            Include = 0,
            Exclude
        }
    }

    public class HintResult  {
        public AvailableActionModel AvailableActionModel;
        public CardInstance CardInstance;
        public List<CardInstance> CardInstances;
        public int SimpleIndex;
        public Server Server;

        /// <summary>
        /// Three score tiers; how they are ranked against each other is left to whoever reads the
        /// result.
        /// </summary>
        public int PrimaryScore;
        public int SecondaryScore;
        public int TertiaryScore;

        public int IntValue;
        public bool BooleanValue;
        public double DoubleValue;

    }
}
