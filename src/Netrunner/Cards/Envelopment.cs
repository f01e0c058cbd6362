using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Cards
{
    public class Envelopment : CardRules
    {
        public override void OnInstantiate()
        {
            // counter count indicated # of "End the Run" subroutines, followed by 1 "trash this card" subroutine
            
            CardDefinitionUtilities.Instruction_PlaceCountersOnThis(AddTriggeredAbility(EventTrigger.OnRez), CounterType.Power, 4);
            
            // Each Corp turn one counter comes off, so one "End the run" subroutine is lost per
            // turn.
            AddTriggeredAbility(EventTrigger.OnCorpTurnBegin).AutoTrigger(AutoTriggerStep.RemoveCounters).Instruction().Effects(data => new MoveCounterEffect(1, CounterType.Power, data.SourceCard, (CardInstance)null));
        }
        
        //this is a hacky, but not crazy way to implement this
        public override void DoHackySubroutineModification(CardInstance card)
        {
            // The trash subroutine is added only once and is kept as the last entry from then on.
            if (card.VariableSubroutines.Count == 0)
            {//one time add the 'trash this card'
                Ability addSubroutine = CreateIndependentSubroutineAbility().Description("Trash this card").Instruction().Effects(data => new TrashEffect(data.SourceCard));
                
                card.VariableSubroutines.Add(addSubroutine);
            }
            
            // With the trash subroutine at the end, list length is counters + 1; e.g. 2 counters
            // gives 3 subroutines.
            int numSubsDesired = card.PowerCounters;
            
            while (card.VariableSubroutines.Count - 1 < numSubsDesired)
            {
                Ability addSubroutine = CardDefinitionUtilities.Instruction_EndTheRun(CreateIndependentSubroutineAbility().Description("End the run"));
                
                                                                                      
                // Inserting before the last index keeps "Trash this card" at the bottom.
                card.VariableSubroutines.Insert(card.VariableSubroutines.Count - 1, addSubroutine);
            }
            
            while (card.VariableSubroutines.Count - 1> numSubsDesired)
            {
                
                // Count - 2 is the last "End the run" entry, so removing it never touches the
                // trash subroutine.
                card.VariableSubroutines.RemoveAt(card.VariableSubroutines.Count - 2);//remove the bottom one so trash is still last
                
            }
        }
    }
}
