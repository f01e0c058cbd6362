/*
 * Identifies a mark at the start of each Runner turn. It breaks two subroutines for 2 credits, but
 * only while encountering ice in the marked server.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class TunnelVision : CardRules
    {
        public override void OnInstantiate()
        {
            // Runs without a prompt at the start of every Runner turn.
            AddTriggeredAbility(EventTrigger.OnRunnerTurnBegin)
              .AutoTrigger(AutoTriggerStep.Noninteractive)
              .Instruction()
              .Effects(data => new IdentifyMarkEffect());

            // The null check stops ice without a server from matching a null MarkedServer.
            // AutoBreak(2) matches the two subroutines the instruction breaks.
            IcebreakingInstruction(Interface(IcebreakingConditions(
                    AddPaidAbility(Costs.FromCredits(2))
                        .Description("Fill in when NRDB has card")
                        .Tag(AbilityTag.Icebreaking)))
                  .AbilityCondition(data =>
                            data.GameState.EncounteredIce.Server != null
                            && data.GameState.EncounteredIce.Server == data.GameState.MarkedServer),
                2).AutoBreak(2);
            StandardPumpAbility(2, 2, RulesScope.Encounter);
        }
    }
}
