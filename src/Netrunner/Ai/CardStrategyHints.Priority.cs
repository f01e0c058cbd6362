/*
 * Ranks Runner cards by how they cover ICE, and screens out Runner installs that would be
 * wasteful. The target ICE comes from the server with the highest Potential in ServerList, or from
 * all installed Corp ICE when that gives none. Each card is scored against that ICE, and the
 * scores sort the cards into three ordered groups. The install check is a series of early exits
 * that reject a card before any action-specific checks run.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        public List<CardInstance> GetRunnerPriorityIceList(CGameState gameState)
        {
            List<CardInstance> priorityIceList = new List<CardInstance>();

            // Ties in Potential keep the first entry in ServerList's enumeration order, since
            // OrderByDescending is stable and the loop only replaces on a strictly higher value.
            if (ServerList.Count > 0)
            {
                List<(Server, double)> list = ServerList.OrderByDescending(s => s.Value.Potential).Select(s => (s.Key, s.Value.Potential)).ToList();

                double highestValue = list[0].Item2;
                Server highestServer = list[0].Item1;

                foreach ((Server, double) tuple in list)
                {
                    if (tuple.Item2 > highestValue)
                    {
                        highestValue = tuple.Item2;
                        highestServer = tuple.Item1;
                    }
                }

                // If the top server has no ICE, the list stays empty and the fallback below uses
                // every installed Corp ICE instead.
                if (highestServer.Ice.Count > 0)
                {
                    priorityIceList.AddRange(highestServer.Ice);
                }
            }

            if (priorityIceList.Count == 0)
            {
                foreach (CardInstance instance in gameState.GetInstalledCorpCards())
                {
                    if (instance.Info.Type == CardType.ICE)
                    {
                        priorityIceList.Add(instance);
                    }
                }
            }

            return priorityIceList;
        }

        // Less than zero means less desired to play, 0 no impact, and greater for more desire.
        public int GetEstimateOfRunnerCardPriority(CGameState gameState, CardInstance cardForPriority, List<CardInstance> priorityIceList)
        {
            // Only the first ICE in list order that the Runner knows and this card can break
            // decides the score. The score is +1 when no compatible breaker is installed yet, and
            // -1 when one already is.
            foreach (CardInstance ice in priorityIceList)
            {
                if (IsCardKnownToRunner(gameState, ice))
                {
                    if (IsCompatibleBreakerForIce(gameState, cardForPriority, ice))
                    {
                        if (!IsCompatibleBreakerInstalled(gameState, ice))
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                }
            }

            return 0;
        }

        public List<CardInstance> GetCopyOfCardListSortedByRunnerPriority(CGameState gameState, List<CardInstance> cardsToSort)
        {
            // Three groups, for positive, zero and negative scores, joined in that order.
            List<List<CardInstance>> returnRunnerCardValueQuartiles = new List<List<CardInstance>>
            {
                new List<CardInstance>(),
                new List<CardInstance>(),
                new List<CardInstance>()
            };

            List<CardInstance> priorityIceList = GetRunnerPriorityIceList(gameState);

            foreach (CardInstance instance in cardsToSort)
            {
                int evalResult = GetEstimateOfRunnerCardPriority(gameState, instance, priorityIceList);

                if (evalResult < 0)
                {
                    returnRunnerCardValueQuartiles[2].Add(instance);
                }
                else if (evalResult > 0)
                {
                    // Inserting at the front reverses the input order within the positive group.
                    // Example: A(+1), B(0), C(+1), D(-1) sorts to C, A, B, D.
                    returnRunnerCardValueQuartiles[0].Insert(0, instance);
                }
                else
                {
                    returnRunnerCardValueQuartiles[1].Add(instance);
                }
            }

            List<CardInstance> returnRunnerCardValueList = new List<CardInstance>();

            foreach (List<CardInstance> listInstance in returnRunnerCardValueQuartiles)
            {
                returnRunnerCardValueList.AddRange(listInstance);
            }

            return returnRunnerCardValueList;
        }

        /// <summary>
        /// Returns false when the install would be wasteful and true otherwise. Without
        /// availableActionModel, only the card-level checks run.
        /// </summary>
        public bool IsBasicWastefulInstallCheckPassed(CGameState gameState, CardInstance cardToInstall, List<AvailableActionModel> installActions, AvailableActionModel availableActionModel = null)
        {
            if (IsUniqueCopyAlreadyInstalled(gameState, cardToInstall))
            {
                return false;
            }

            if (cardToInstall.GetFinalSubtypes().Contains(Subtype.Console) && IsCardInstalledWithSubType(gameState, Subtype.Console))
            {
                return false;
            }

            // Resources are rejected whenever gameState.Tags is above zero.
            if (cardToInstall.Info.Type == CardType.Resource && gameState.Tags > 0)
            {
                return false;
            }

            // When the install would exceed memory, it is rejected here before the duplicate
            // breaker and exclusion checks run.
            if (IsMemoryExceededByInstall(gameState, cardToInstall))
            {
                return false;
            }

            List<Subtype> subtypes = cardToInstall.GetFinalSubtypes();

            // A duplicate breaker type returns false, so it fails the check before the exclusion
            // test below.
            if (subtypes.Contains(Subtype.Fracter))
            {
                if (IsCardInstalledWithSubType(gameState, Subtype.Fracter))
                {
                    return false;
                }
            }
            if (subtypes.Contains(Subtype.Decoder))
            {
                if (IsCardInstalledWithSubType(gameState, Subtype.Decoder))
                {
                    return false;
                }
            }

            if (subtypes.Contains(Subtype.Killer))
            {
                if (IsCardInstalledWithSubType(gameState, Subtype.Killer))
                {
                    return false;
                }
            }

            // Allow multiple AIs, memory considerations aside
            if (subtypes.Contains(Subtype.AI) && GetEssentialBreakerSubtypesNotInGripOrExclusions(gameState, gameState.GetInstalledRunnerCards()).Count == 0)
            {
                // Returning here skips the action-type check, the Trojan host check and the
                // exclusion test.
                return true;
            }

            if (availableActionModel != null)
            {
                // Only install actions are valid here; any other action type throws.
                if (availableActionModel.Type != PlayerActionType.InstallRunner)
                {
                    throw new System.Exception("Non-install action was sent to IsBasicWastefulInstallCheckPassed?");
                }

                if (subtypes.Contains(Subtype.Trojan))
                {
                    // Card2Id names the host. A host that already carries a Trojan makes this
                    // install pass without the exclusion test.
                    CardInstance hostInstance = gameState.GetInstanceFromId(availableActionModel.Card2Id);

                    if (hostInstance.HostChildren.Any(c => c.GetFinalSubtypes().Contains(Subtype.Trojan)))
                    {
                        return true;
                    }
                }

                if (IsActionExcluded(gameState, installActions, availableActionModel))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
