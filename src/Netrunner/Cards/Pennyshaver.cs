using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Pennyshaver: banks 1 credit per successful run and pays them out with a click.
    /// </summary>
    public class Pennyshaver : CardRules
    {
        /// <summary>
        /// The click ability places 1 credit before the take, so 2 banked credits pay out 3.
        /// </summary>
        public override void OnInstantiate()
        {
            // Constant: +1 MU.
            AddStaticAbility(card => new MemoryModifierState(1));

            // When you make a successful run, place 1[credit] on this hardware.
            AddTriggeredAbility(EventTrigger.OnSuccessfulRun)
                .Instruction()
                .Effects(data => new PlaceCreditsOnCardEffect(1, data.SourceCard));

            // [click]: Place 1[credit] on this hardware, then take all credits from it.
            AddPaidAbility(Costs.ONE_CLICK)
                .Description("Place 1{credit} on this hardware, then take all credits from it.")
                .Instruction()
                .Effects(data => new PlaceCreditsOnCardEffect(1, data.SourceCard))
                .Instruction()
                .Effects(data => new TakeCreditsFromCardEffect(PlayerSide.Runner, data.SourceCard.Credits, data.SourceCard));
        }
    }
}
