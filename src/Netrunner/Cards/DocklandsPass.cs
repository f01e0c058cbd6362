/*
 * Grants one extra access when the breached server is HQ and turn history has no earlier HQ
 * breach; otherwise the modifier adds zero.
 */
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class DocklandsPass : CardRules
    {
        public override void OnInstantiate()
        {
            // The first time each turn you breach HQ, access 1 additional card.
            AddStaticAbility(card => new ModifyAccessAmountState(pd =>
            {
                // A second HQ breach finds the first breach record, so it gets 0.
                if (!pd.GameState.TurnHistory.None<BreachRecord>(br => br.BreachedServer is HQ) ||
                    pd.BreachedServer is not HQ)
                {
                    return 0;
                }

                return 1;
            }));
        }
    }
}
