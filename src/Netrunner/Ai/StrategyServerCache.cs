using Netrunner.Engine;
using Netrunner.Cards;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// Describes the run potential of a given server
    /// </summary>
    public class StrategyServerCache
    {
        /// <summary>
        /// The potential of the server
        /// </summary>
        public double Potential;

        /// <summary>
        /// Context referenced action, i.e. play this card
        /// </summary>
        public AvailableActionModel BestAction;

        /// <summary>
        /// Why are we doing this
        /// </summary>
        public PlayerActionType RequiredFinalActionType;
    }

    /// <summary>
    /// An ordered pair that describes a run that the AI runner would make
    /// </summary>
    public class RunPlanning
    {
        /// <summary>
        /// The potential of the run
        /// </summary>
        public double Potential;

        /// <summary>
        /// The target of this run attempt
        /// </summary>
        public Server Server;
    }
}
