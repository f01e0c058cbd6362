using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for DZMZ Optimizer: +1 MU and a 1 credit discount on the turn's first program install.
    /// </summary>
    public class DZMZOptimizer : CardRules
    {
        public override void OnInstantiate()
        {
            // Constant: +1 MU.
            AddStaticAbility(card => new MemoryModifierState(1));

            // The first program you install each turn costs 1[credit] less to install.
            AddStaticAbility(card => new ModifyCardCostState(pd =>
            {
                // Non-programs, and any program after one was installed this turn, get no
                // discount.
                if (!pd.CardToModify.IsProgram || !pd.GameState.TurnHistory.None<InstallRecord>(ir => ir.InstalledCard.IsProgram))
                {
                    return 0;
                }

                return -1;
            }));
        }
    }
}
