using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Sneakdoor Beta: a click run on Archives. The timing engine turns a successful
    /// run it started into a successful run on HQ.
    /// </summary>
    public class SneakdoorBeta : CardRules
    {
        public override void OnInstantiate()
        {
            // [click]: Make a run on Archives.
            AddPaidAbility(Costs.ONE_CLICK)
                .Description("Make a run on Archives. If successful, instead treat it as a successful run on HQ.")
                .Instruction()
                .ResolutionTimeActions(PlayerSide.Runner, data => new[]
                {
                    new AvailableAction { Type = PlayerActionType.Run, Server = data.GameState.Archives }
                });
        }
    }
}
