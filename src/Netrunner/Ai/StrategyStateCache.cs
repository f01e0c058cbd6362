using Netrunner.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Ai
{
    /// <summary>
    /// Tracks data about the game
    /// </summary>
    public class StrategyStateCache
    {
        /// <summary>
        /// The number of turns that the game has progressed through. This is incremented
        /// every time a turn is added.
        /// </summary>
        private int mTurns;
        /// <summary>
        /// Counts per (server, outcome) pair. Pairs never recorded are absent rather than stored as
        /// zero, so callers should read through GetRuns.
        /// </summary>
        private readonly Dictionary<(Server, RunSuccessState), int> mRuns;

        /// <summary>
        /// Getter for the number of turns this round
        /// </summary>
        public int Turns { get => mTurns; }

        /// <summary>
        /// Constructor
        /// </summary>
        public StrategyStateCache ()
        {
            mTurns = 0;
            mRuns = new Dictionary<(Server, RunSuccessState), int> ();
        }

        /// <summary>
        /// Adds runs as counted from a history
        /// </summary>
        private void AddRun (Server server, RunSuccessState successState)
        {
            if (mRuns.ContainsKey ((server, successState)))
            {
                mRuns[(server, successState)]++;
            }
            else
            {
                mRuns[(server, successState)] = 1;
            }
        }

        /// <summary>
        /// Adds a turn based on its history
        /// </summary>
        public int AddTurn(History history)
        {
            mTurns++;

            // Only successful runs are counted, so GetRuns reports zero for every other outcome. A
            // run that succeeds on the same server twice in one turn adds two.
            foreach (var run in history.Where<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful).ToList())
            {
                // The count is keyed by the run's final target, not by the server where the run
                // started.
                AddRun (run.FinalTarget, run.SuccessState);
            }

            return mTurns;
        }

        /// <summary>
        /// Gets the number of runs on a specific server with matching run state
        /// </summary>
        public int GetRuns(Server server, RunSuccessState successState)
        {
            if (mRuns.ContainsKey((server, successState)))
            {
                return mRuns[(server, successState)];
            }
            else
            {
                // An unrecorded pair means no matching runs yet, so zero is returned instead of
                // throwing.
                return 0;
            }
        }
    }
}
