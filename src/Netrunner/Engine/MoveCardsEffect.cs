/*
 * Moves one or more cards into a target zone, building a fresh card instance for every card that
 * leaves its current zone. Static factories cover stealing, scoring, forfeiting and removing from
 * the game. OnInitialize, run through Initialize, must come before OnActivate. It fills
 * CardsInNewZone, and OnActivate pairs each moving card with the next new instance before handing
 * both to the rules interface.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class MoveCardsEffect : RulesEffect
    {
        //Moved Cards
        public List<CardInstance> CardsToMove;

        public static MoveCardsEffect CreateSteal(CardInstance card)
        {
            return new MoveCardsEffect(card, CardInstanceZoneType.RunnerScorePile, CardMoveType.Steal);
        }

        public static MoveCardsEffect CreateScore(CardInstance card)
        {
            return new MoveCardsEffect(card, CardInstanceZoneType.CorpScorePile, CardMoveType.Score);
        }

        public static MoveCardsEffect CreateForfeitAgenda(CardInstance card)
        {
            return new MoveCardsEffect(card, CardInstanceZoneType.CorpExile, CardMoveType.Forfeit);
        }

        public static MoveCardsEffect CreateRemoveFromGame(CardInstance card)
        {
            CardInstanceZoneType destination = card.Info.Side == PlayerSide.Corporation ? CardInstanceZoneType.CorpExile : CardInstanceZoneType.RunnerExile;
            return new MoveCardsEffect(card, destination, CardMoveType.None);
        }

        /// <summary>
        /// Returns null for an empty list. Single throws when the cards belong to both sides, so
        /// the list must come from one side.
        /// </summary>
        public static MoveCardsEffect CreateRemoveFromGame(List<CardInstance> cards)
        {
            if (cards.Any())
            {
                CardInstanceZoneType destination = cards.Select((c) => c.Info.Side == PlayerSide.Corporation ? CardInstanceZoneType.CorpExile : CardInstanceZoneType.RunnerExile
                  ).Distinct().Single();
                return new MoveCardsEffect(cards, destination, CardMoveType.None);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only cards that change zone get an entry here, in the same order as CardsToMove.
        /// </summary>
        public List<CardInstance> CardsInNewZone = new List<CardInstance>();
        private bool mMoveToFront;
        public Server DestinationServer;

        public CardInstanceZoneType TargetZone;
        public CardMoveType MoveType;

        public MoveCardsEffect(CardInstance card, CardInstanceZoneType targetZone, CardMoveType moveType, bool moveToFront = false)
        {
            CardsToMove = new List<CardInstance>() { card };
            this.TargetZone = targetZone;
            this.mMoveToFront = moveToFront;
            MoveType = moveType;
        }

        public MoveCardsEffect(List<CardInstance> cards, CardInstanceZoneType targetZone, CardMoveType moveType, bool moveToFront = false)
        {
            CardsToMove = cards.ToList(); //copy list for safety
            TargetZone = targetZone;
            mMoveToFront = moveToFront;
            MoveType = moveType;
        }

        //uncommon convenience constructors
        public MoveCardsEffect(List<CardInstance> cards, CardInstanceZoneType target, bool moveToFront = false) //no move-type version
        {
            CardsToMove = cards.ToList();
            TargetZone = target;
            mMoveToFront = moveToFront;
        }

        public MoveCardsEffect(CardInstance card, CardInstanceZoneType target, bool moveToFront = false) //no move-type version
        {
            CardsToMove = new List<CardInstance>() { card };
            TargetZone = target;
            mMoveToFront = moveToFront;
        }

        /// <summary>
        /// Installs a single card into a Corporation server at the default position; MoveType keeps
        /// its default value.
        /// </summary>
        public MoveCardsEffect(CardInstance card, Server target)
        {
            CardsToMove = new List<CardInstance>() { card };
            TargetZone = CardInstanceZoneType.CorpInstalled;
            DestinationServer = target;
        }

        protected override void OnInitialize()
        {
            foreach (CardInstance card in CardsToMove)
            {
                // A card already in the target zone keeps its own instance. OnActivate repeats the
                // same zone check, and both checks must agree for the indices to line up.
                if (card.Zone != TargetZone) //if we're not staying in the same zone, create new instances of the cards to use in the new zone
                {
                    CardInstance newInstance = new CardInstance(card.Info, mGameSession.TimingEngine, mGameSession.GameState, mGameSession.GameState.GetNextId(), mGameSession.GameState.GetNextCardIndex());
                    CardsInNewZone.Add(newInstance);
                }
            }
        }

        public override void OnActivate()
        {
            List<CardInstance> newOrigin = CardsToMove.ToList();
            List<CardInstance> newDest = CardsInNewZone.ToList();

            // Both lists are reversed together so each origin stays paired with its new instance.
            // Cards A, B and C are handled as C, B, A, so if each move puts its card at the front,
            // A ends up frontmost and the listed order is kept.
            if (mMoveToFront)
            {
                newOrigin.Reverse();
                newDest.Reverse();
            }

            int destIndex = 0;
            for (int ii = 0; ii < newOrigin.Count; ii++)
            {
                CardInstance origin = newOrigin[ii];
                CardInstance copiedDestination;
                if (origin.Zone == TargetZone)
                {
                    copiedDestination = origin;
                }
                else
                {
                    // CardsInNewZone skips cards staying in their zone, so it has its own index.
                    copiedDestination = newDest[destIndex++];
                }

                // Passes the old and new instance, the front flag and this effect as the source.
                mGameSession.RulesInterface.MoveCardWithSideEffects(origin, copiedDestination, TargetZone, MoveType, DestinationServer, 0, null, mMoveToFront, this, false);
            }
        }
    }
}
