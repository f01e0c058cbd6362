/*
 * Chooses the server the Corp should protect next by picking the lowest protection value among HQ,
 * R&D, the remotes, a new remote (null) and Archives. High-value targets, both in remotes and in
 * hand, pull the choice toward remotes. The two public entry points cache one result for each
 * setting of the archives flag in CorpCachedServerToProtect.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    partial class CardStrategyHints
    {
        public int GetCountHighValueTargetsInstalledAllServers(CGameState gameState)
        {
            int highValueTargets = 0;

            foreach (RemoteServer remote in gameState.RemoteServers)
            {
                highValueTargets += GetCountHighValueTargetsInServer(gameState, remote);
            }

            return highValueTargets;
        }

        /// <summary>
        /// Returns the first remote, in RemoteServers order, whose root holds a high-value target,
        /// or null when no remote does.
        /// </summary>
        public RemoteServer GetHighValueTargetServer(CGameState gameState)
        {
            foreach (RemoteServer remote in gameState.RemoteServers)
            {
                foreach (CardInstance instance in remote.Root)
                {
                    if (IsHighValueTarget(gameState, instance))
                    {
                        return remote;
                    }
                }
            }

            return null;
        }

        Server GetRecalculatedServerToProtect(CGameState gameState, bool ignoreArchives = false, System.Action<string> logFunc = null)
        {
            Dictionary<string, double> debugDictionary = new Dictionary<string, double>();
            // The starting server, which is R&D against a Shaper Runner and HQ otherwise, wins
            // ties because later servers must score strictly lower. Example: against a Shaper,
            // with HQ and R&D both at 3, R&D is kept.
            Server bestServer = gameState.HQ;

            if (gameState.RunnerId.Info.Faction == Faction.Shaper)
            {
                bestServer = gameState.RnD;
            }

            double bestValue = GetServerProtectionValue(gameState, bestServer);

            debugDictionary["HQ"] = GetServerProtectionValue(gameState, gameState.HQ);
            if (debugDictionary["HQ"] < bestValue)
            {
                bestServer = gameState.HQ;
                bestValue = debugDictionary["HQ"];
            }

            debugDictionary["RnD"] = GetServerProtectionValue(gameState, gameState.RnD);
            if (debugDictionary["RnD"] < bestValue)
            {
                bestServer = gameState.RnD;
                bestValue = debugDictionary["RnD"];
            }

            foreach (Server remote in gameState.RemoteServers)
            {
                string remoteName = remote.ToString();
                debugDictionary[remoteName] = GetServerProtectionValue(gameState, remote);

                // A scoring remote's value drops by one for each high-value target in hand, which
                // makes it more likely to be picked.
                if (IsScoringServer(gameState, remote))
                {
                    debugDictionary[remoteName] -= GetCountHighValueTargetsInHand(gameState);
                }

                if (debugDictionary[remoteName] < bestValue)
                {
                    bestServer = remote;
                    bestValue = debugDictionary[remoteName];
                }
            }

            // A new remote (null) is a candidate only when there is no empty protected remote.
            if (GetEmptyProtectedRemotes(gameState).Count == 0)
            {
                debugDictionary["null"] = GetServerProtectionValue(gameState, null);
                if (debugDictionary["null"] < bestValue)
                {
                    bestServer = null;
                    bestValue = debugDictionary["null"];
                }
            }

            // Instead of null (New remote), protect any remote with high value target installed here
            if (bestServer == null || bestServer is RemoteServer)
            {
                // The redirect leaves bestValue unchanged, so Archives below is still compared
                // against the score of the server that was replaced.
                if (GetCountHighValueTargetsInstalledAllServers(gameState) > 0 && GetCountHighValueTargetsInServer(gameState, bestServer) == 0)
                {
                    bestServer = GetHighValueTargetServer(gameState);
                }
            }

            // Archives is compared last and can override every earlier choice, including the
            // redirect.
            if (!ignoreArchives)
            {
                debugDictionary["Archives"] = GetServerProtectionValue(gameState, gameState.Archives);
                if (debugDictionary["Archives"] < bestValue)
                {
                    bestServer = gameState.Archives;
                    bestValue = debugDictionary["Archives"];
                }
            }

            // debugDictionary only feeds this log and never affects the result.
            if (logFunc != null)
            {
                logFunc("Server protection scores: " + string.Join("; ", debugDictionary.Select((ps) => ps.Key + ": " + ps.Value)));
            }

            return bestServer;
        }

        public Server GetServerToProtect(CGameState gameState, System.Action<string> logFunc = null)
        {
            bool ignoreArchives = false;

            // A null result, meaning a new remote, is stored as null and so is recalculated on
            // every call. logFunc is called only when a recalculation happens.
            if (CorpCachedServerToProtect[ignoreArchives] == null)
            {
                CorpCachedServerToProtect[ignoreArchives] = GetRecalculatedServerToProtect(gameState, ignoreArchives, logFunc);
            }

            return CorpCachedServerToProtect[ignoreArchives];
        }

        public Server GetServerToProtectIgnoreArchives(CGameState gameState, System.Action<string> logFunc = null)
        {
            bool ignoreArchives = true;

            // Cached under the true key, separately from GetServerToProtect, so the two results
            // can differ.
            if (CorpCachedServerToProtect[ignoreArchives] == null)
            {
                CorpCachedServerToProtect[ignoreArchives] = GetRecalculatedServerToProtect(gameState, ignoreArchives, logFunc);
            }

            return CorpCachedServerToProtect[ignoreArchives];
        }
    }
}
