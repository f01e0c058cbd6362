using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Echo : CardRules
    {
        //"Automatically Derez 2nd rezzed Harmonic card each turn" [no code support for this]
        
        public override void OnInstantiate()
        {
            //when 'any other card' is rezzed, if it has subtype harmonic, add a counter
            CardDefinitionUtilities.Instruction_PlaceCountersOnThis(AddTriggeredAbility(EventTrigger.OnOtherRezzed).TriggerCondition(data => data.TriggerParameters.SubjectCard.GetFinalSubtypes().Contains(Subtype.Harmonic)), CounterType.Power, 1);
                
        }
        
        //this is a hacky, but not crazy way to implement this
        public override void DoHackySubroutineModification(CardInstance card)
        {
            // Subroutine count follows power counters exactly, e.g. 3 counters gives 3 "End the
            // run" subroutines.
            int numSubsDesired = card.PowerCounters;
            
            // New subroutines are built fresh each time, because each one needs its own Ability
            // instance in the list.
            while (card.VariableSubroutines.Count < numSubsDesired)
            {
                Ability addSubroutine = CardDefinitionUtilities.Instruction_EndTheRun(CreateIndependentSubroutineAbility().Description("End the run"));
                                
                card.VariableSubroutines.Add(addSubroutine);
            }
            
            while (card.VariableSubroutines.Count > numSubsDesired)
            {
                
                // Excess subroutines are removed from the front, so the ones added earliest go
                // first when counters drop.
                card.VariableSubroutines.RemoveAt(0);//remove the top one                
            }
        }
    }
}
