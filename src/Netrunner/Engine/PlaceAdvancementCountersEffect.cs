/*
 * Counter effects for the source card plus a purge of all virus counters. Each placement adds
 * straight to the source card's counter, sets the effect's Text and adds a token record to the
 * turn history. The purge goes through the rules interface for every card holding virus counters,
 * then fires a single purge trigger.
 */
namespace Netrunner.Engine
{
  public class PlaceAgendaCounterEffect : RulesEffect
  {
    private int mAmount;
    public PlaceAgendaCounterEffect(int amount)
    {
      mAmount = amount;
    }

    public override void OnActivate()
    {
      Source.AgendaCounters += mAmount;
      // Plural only above 1: an amount of 2 gives "2 advancement counters placed on" plus the
      // anonymized name, while 1 or less stays singular.
      Text = mAmount.ToString() + " advancement counter" + (mAmount > 1 ? "s " : " ") + "placed on " + Source.GetAnonymizedName();
      mGameSession.GameState.TurnHistory.AddTokenRecord(CounterType.Agenda, Source, null, this);
    }
  }

  public class PlacePowerCounterEffect : RulesEffect
  {
    private int mAmount;
    public PlacePowerCounterEffect(int amount)
    {
      mAmount = amount;
    }

    public override void OnActivate()
    {
      Source.PowerCounters += mAmount;
      // Same wording rule as above, so 3 reads "3 power counters placed on" plus the name.
      Text = mAmount.ToString() + " power counter" + (mAmount > 1 ? "s " : " ") + "placed on " + Source.GetAnonymizedName();
      mGameSession.GameState.TurnHistory.AddTokenRecord(CounterType.Power, Source, null, this);
    }
  }

  public class PlaceVirusCounterEffect : RulesEffect
  {
    private int mAmount;
    public PlaceVirusCounterEffect(int amount)
    {
      mAmount = amount;
    }

    public override void OnActivate()
    {
      Source.VirusCounters += mAmount;
      // Same wording rule; the record's null second card means no source card was involved.
      Text = mAmount.ToString() + " virus counter" + (mAmount > 1 ? "s " : " ") + "placed on " + Source.GetAnonymizedName();
      mGameSession.GameState.TurnHistory.AddTokenRecord(CounterType.Virus, Source, null, this);
    }
  }

  public class PurgeVirusCountersEffect : RulesEffect
  {
    public override void OnActivate()
    {
      foreach( var card in mGameSession.GameState.AllCardInstances)
      {
        // Cards with zero virus counters are skipped, so removal is only requested where there is
        // something to remove.
        if( card.VirusCounters != 0)
        {
          mGameSession.RulesInterface.RemoveVirusCounter(card, card.VirusCounters);
        }
      }

      // The trigger fires once, after every card has been cleared.
      mGameSession.TimingEngine.FireTrigger( EventTrigger.OnPurgeVirus);
    }
  }
}
