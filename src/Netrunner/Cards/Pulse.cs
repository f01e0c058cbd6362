/*
 * Defines Harmonic-support ice. Rezzing it on the server being run always costs the Runner a
 * click.
 */
using System;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Pulse : CardRules
    {
        public override void OnInstantiate()
        {
            AddTriggeredAbility(EventTrigger.OnRez).TriggerCondition(data => data.GameState.CurrentServer == data.SourceCard.Server).Instruction().Effects(data => new LoseClicksEffect(PlayerSide.Runner, 1));
                    
            // Counts every rezzed installed corp card with the Harmonic subtype. Example: two such
            // cards means the Runner loses 2 credits.
            AddSubroutineAbility("Not in NRDB yet").Instruction().Effects(data => new LoseCreditsEffect(PlayerSide.Runner, data.GameState.GetInstalledCorpCards().Count(c => c.GetFinalSubtypes().Contains(Subtype.Harmonic) && c.CardState == CardState.Rezzed)));
            
            
            
            // The Runner can spend one click to stop the end-the-run effect.
            CardDefinitionUtilities.Instructions_NestedNegateCost_Effect(AddSubroutineAbility("Not in NRDB yet").Description("End the run unless the runner spends click."), 
                PlayerSide.Runner, data =>  new Costs { Clicks = 1}, data => new EndTheRunEffect());    
        }
    }
}
