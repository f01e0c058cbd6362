/*
 * Moves counters of one type from a source card to either a card or a player, then records the
 * move in the turn history.
 */
namespace Netrunner.Engine
{
  public class MoveCounterEffect : RulesEffect
  {
    private int mAmount;
    private CounterType mType;
    private CardInstance mSource;
    private CardInstance mDestinationCard;
    private PlayerSide mDestinationPlayer;
    
    public MoveCounterEffect( int amount, CounterType type, CardInstance source, CardInstance destinationCard)
    {
      mAmount = amount;
      mType = type;
      mSource = source;
      mDestinationCard = destinationCard;
      // Card destination: the player side is set to None so only the card is used.
      mDestinationPlayer = PlayerSide.None;
    }

    public MoveCounterEffect( int amount, CounterType type, CardInstance source, PlayerSide destinationPlayer)
    {
      mAmount = amount;
      mType = type;
      mSource = source;
      // Player destination: the card is null, and the history record below gets that null card.
      mDestinationCard = null;
      mDestinationPlayer = destinationPlayer;
    }

    public override void OnActivate()
    {
      mGameSession.RulesInterface.MoveCounter( mType, mAmount, mSource, mDestinationCard, mDestinationPlayer);
      // The record is added after the move and includes this effect as its cause.
      mGameSession.GameState.TurnHistory.AddTokenRecord(mType, mDestinationCard, mSource, this);
    }
  }
}
