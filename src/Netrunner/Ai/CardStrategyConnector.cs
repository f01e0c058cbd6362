/*
 * Holds one Corp and one Runner strategy per CardStrategyHints key in static dictionaries and
 * hands them out under a begin and end pairing. BeginUsing marks the strategy in use and blocks
 * new MonteCarloSearchTree trees for that key until the matching EndUsing allows them again.
 * Nested begins, unmatched ends and repeat registrations throw.
 */
using Netrunner.Cards;
using System.Collections.Generic;

namespace Netrunner.Ai
{
    public class CardStrategyConnector
    {
        /// <summary>
        /// Strategies and their in-use flags share keys; Setup fills both together.
        /// </summary>
        private static readonly Dictionary<CardStrategyHints, CorpStrategy> mCorpStrategy = new();
        private static readonly Dictionary<CardStrategyHints, bool> mUsingCorp = new();

        private static readonly Dictionary<CardStrategyHints, RunnerStrategy> mRunnerStrategy = new();
        private static readonly Dictionary<CardStrategyHints, bool> mUsingRunner = new();

        /// <summary>
        /// A strategy is filed by its runtime type; one that is neither kind registers nothing and
        /// raises no error.
        /// </summary>
        public static void Setup(CardStrategyHints csh, IStrategy strategy)
        {
            if (strategy is CorpStrategy corpStrategy)
            {
                if (mCorpStrategy.ContainsKey(csh))
                    throw new System.Exception("Corp connector is already set");

                mCorpStrategy[csh] = corpStrategy;
                mUsingCorp[csh] = false;
            }

            if (strategy is RunnerStrategy runnerStrategy)
            {
                if (mRunnerStrategy.ContainsKey(csh))
                    throw new System.Exception("Runner connector is already set");

                mRunnerStrategy[csh] = runnerStrategy;
                mUsingRunner[csh] = false;
            }
        }

        /// <summary>
        /// Beginning on a key never set up throws KeyNotFoundException from the dictionary lookup.
        /// </summary>
        public static CorpStrategy BeginUsingCorp(CardStrategyHints csh)
        {
            if (mUsingCorp[csh])
                throw new System.Exception("Already using Corp connector, call EndUsingCorp first");

            MonteCarloSearchTree.PreventNewTrees(csh);

            mUsingCorp[csh] = true;

            return mCorpStrategy[csh];
        }

        public static void EndUsingCorp(CardStrategyHints csh)
        {
            if (!mUsingCorp[csh])
                throw new System.Exception("Not using Corp connector, call BeginUsingCorp first");

            MonteCarloSearchTree.AllowNewTrees(csh);

            mUsingCorp[csh] = false;
        }

        public static RunnerStrategy BeginUsingRunner(CardStrategyHints csh)
        {
            if (mUsingRunner[csh])
                throw new System.Exception("Already using Runner connector, call EndUsingRunner first");

            MonteCarloSearchTree.PreventNewTrees(csh);

            mUsingRunner[csh] = true;

            return mRunnerStrategy[csh];
        }

        public static void EndUsingRunner(CardStrategyHints csh)
        {
            if (!mUsingRunner[csh])
                throw new System.Exception("Not using Runner connector, call BeginUsingRunner first");

            MonteCarloSearchTree.AllowNewTrees(csh);

            mUsingRunner[csh] = false;
        }
    }
}
