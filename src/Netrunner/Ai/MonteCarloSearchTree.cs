/*
 * Searches ahead from a game session to choose a sequence of decisions for one player. Each node
 * of the Monte Carlo tree holds its own session copy with one response already submitted.
 * GetBestActions builds one tree, or with goWide several differently seeded trees in parallel.
 * Each tree repeats selection, expansion, a random rollout and backpropagation for the configured
 * number of iterations. GetPossibleResponsesList supplies candidate responses for each kind of
 * pending request, filtered by the ValidAction and ValidCards delegates and cut off by the
 * caller's terminal check. The caller's success and value functions score states, and a walk down
 * the finished tree by success flag and value yields the returned path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// Holds the search settings and callbacks for one searching player; the node id counter is the
    /// only state that changes across calls.
    /// </summary>
    internal class MonteCarloSearchTree
    {
        /// <summary>
        /// Levels are ordered, and checks compare with &gt;= so each level also prints everything
        /// the lower levels print.
        /// </summary>
        public enum LogMode
        {
            Off = 0,
            Concise = 1,
            Moderate = 2,
            Verbose = 3,
        }

        /// <summary>
        /// Static, so it is shared by every instance: the constructor refuses any strategy-hints
        /// object found here.
        /// </summary>
        private static readonly List<CardStrategyHints> mCardStrategyHintsNotPermittedNewTrees = new();

        /// <summary>
        /// Registers the hints at most once, so a single AllowNewTrees call is enough to lift the
        /// block.
        /// </summary>
        public static void PreventNewTrees(CardStrategyHints csh)
        {
            if (!mCardStrategyHintsNotPermittedNewTrees.Contains(csh))
            {
                mCardStrategyHintsNotPermittedNewTrees.Add(csh);
            }
        }

        /// <summary>
        /// Removes the hints only if present; calling it for hints that were never registered does
        /// nothing.
        /// </summary>
        public static void AllowNewTrees(CardStrategyHints csh)
        {
            if (mCardStrategyHintsNotPermittedNewTrees.Contains(csh))
            {
                mCardStrategyHintsNotPermittedNewTrees.Remove(csh);
            }
        }


        private readonly PlayerSide mPlayer;
        private readonly int mMaxIterations;
        private readonly int mMaxDepth;
        private readonly CardDatabase mCardDatabase;
        private readonly CardStrategyHints mCardStrategyHints;
        /// <summary>
        /// Id source for every node this instance creates, including the roots of parallel tasks,
        /// which all increment the same counter.
        /// </summary>
        private int mIdIterator;
        private readonly Func<GameSession, DecisionResponse, bool> mCheckSuccess;
        private readonly Func<GameSession, DecisionResponse, bool> mCheckTerminal;
        /// <summary>
        /// Called with the session, the response just submitted and whether success has been
        /// reached; Simulation keeps the highest value it returns along a rollout.
        /// </summary>
        private readonly Func<GameSession, DecisionResponse, bool, double> mCalculateValue;
        private readonly LogMode mLogMode;


        /// <summary>
        /// Receives the task id and the fraction of iterations done so far.
        /// </summary>
        public Action<int, float> ProgressFunc;

        /// <summary>
        /// Filters available actions when valid actions are required; the constructor defaults it
        /// to accept everything.
        /// </summary>
        public Func<CGameState, AvailableActionModel, List<AvailableActionModel>, bool> ValidAction;

        public Func<CGameState, List<int>, ChooseCardsRequestReason, bool> ValidCards;

        /// <summary>
        /// When false, a run decision offers only Continue, never JackOut.
        /// </summary>
        public bool AllowJackOut = true;
        /// <summary>
        /// When false, the root's own choices skip the ValidAction and ValidCards filters; deeper
        /// levels always apply them.
        /// </summary>
        public bool RequireValidRootAction = true;


        public MonteCarloSearchTree(PlayerSide player,
            CardDatabase db,
            CardStrategyHints strategyHints,
            int maxIterations,
            int maxDepth,
            Func<GameSession, DecisionResponse, bool> checkSuccess,
            Func<GameSession, DecisionResponse, bool> checkTerminal,
            Func<GameSession, DecisionResponse, bool, double> calculateValue,
            LogMode logMode)
        {
            // Fails before any field is set if these hints are currently registered through
            // PreventNewTrees.
            if (mCardStrategyHintsNotPermittedNewTrees.Contains(strategyHints)) {
                throw new Exception(" New trees are not permitted due to risk of infinite recursion");
            }

            
            mPlayer = player;
            mMaxIterations = maxIterations;
            mMaxDepth = maxDepth;
            mCardDatabase = db;
            mCardStrategyHints = strategyHints;
            mIdIterator = 0;
            mCheckSuccess = checkSuccess;
            mCheckTerminal = checkTerminal;
            mCalculateValue = calculateValue;
            mLogMode = logMode;

            // Default filters accept every action and card selection until the caller replaces
            // them.
            ValidAction = (gameState, aam, actions) => true;
            ValidCards = (gameState, cc, reason) => true;
        }

        /// <summary>
        /// Runs one independent tree per task on its own session copy and returns the roots in task
        /// order.
        /// </summary>
        private async Task<List<MCSTNode>> PerformDistributedIterations(GameSession startingSession, int numThreads,
            PlayerSide searchingPlayer)
        {
            var tasks = new List<Task<MCSTNode>>();
            for (int taskIndex = 0; taskIndex < numThreads; taskIndex++)
            {
                // Each task gets a separate copy reseeded with its index, so tasks 0, 1, 2…
                // explore different random outcomes from the same start.
                var taskSession = startingSession.CreateCopy();
                taskSession.RandomSeed = taskIndex;
                taskSession.GameState.RandomSeed = taskSession.RandomSeed;
                taskSession.GameState.RNG = new Random(taskSession.RandomSeed);
                // Copies the loop index so each lambda sees its own task number rather than the
                // loop variable's final value.
                var capture = taskIndex;
                var task = new Task<MCSTNode>(() =>
                    PerformSynchonrousIterations(taskSession, searchingPlayer, capture));
                tasks.Add(task);
                task.Start();
            }

            // Waits for every task; the results are then read from the finished tasks.
            await Task.WhenAll(tasks.ToArray());

            return tasks.Select(t => t.Result).ToList();
        }

        /// <summary>
        /// Builds one tree from a new root and runs the select, simulate and backpropagate loop on
        /// it.
        /// </summary>
        private MCSTNode PerformSynchonrousIterations(GameSession currentSession, PlayerSide searchingPlayer, int taskId = 0)
        {
            // The root has no response and no parent; its deciding player is the searching player.
            var rootNode = new MCSTNode(mIdIterator++, currentSession,
                null, searchingPlayer);

            for (int iteration = 0; iteration < mMaxIterations; iteration++)
            {
                var selectedNode = Selection(rootNode);

                if (selectedNode != null)
                {
                    // A node that expanded to exactly one child was a forced step, so the
                    // iteration counter is stepped back and that step costs nothing from the
                    // budget.
                    if (selectedNode.Children.Count == 1)
                    {
                        iteration--;
                    }

                    double simulationResult = Simulation(selectedNode);
                    Backpropagation(selectedNode, simulationResult, searchingPlayer);
                }
                // Because of that step-back, the reported fraction can repeat or stall while
                // forced steps are taken.
                ProgressFunc?.Invoke(taskId, (float)iteration / (float)mMaxIterations);
            }

            return rootNode;
        }

        /// <summary>
        /// Logs the explored node count and each first-level child, prefixed with the task number
        /// when several tasks ran.
        /// </summary>
        private void Report(MCSTNode root, int taskNumber = 1, int taskCount = 1)
        {
            var runResultString = "";
            foreach (var run in root.Children)
            {
                runResultString += run.ToString();
            }

            var prefix = taskCount > 1 ? $"Task {taskNumber} e" : "E";
            Log($"{prefix}xplored {root.TotalDescendants} nodes. Result: {runResultString}");
        }


        /// <summary>
        /// Runs the search and returns the chosen path of nodes, from the first decision after the
        /// root down to a leaf.
        /// </summary>
        public List<MCSTNode> GetBestActions(GameSession startingSession, bool goWide = false)
        {
            var session = startingSession.CreateCopy();
            // Turned off on the working copy, and so on every copy made from it during the search.
            session.StorePreviousSessions = false;
            var searchingPlayer = mPlayer;

            MCSTNode bestRoot = null;
            
            if (goWide)
            {
                // Uses at least five tasks: eight processors give 7 tasks, four give 5.
                int numThreads = Math.Max(5, Environment.ProcessorCount - 1);
                var tasks = PerformDistributedIterations(session, numThreads, searchingPlayer);
                var roots = tasks.GetAwaiter().GetResult();
                for (int i = 0; i < roots.Count; i++)
                {
                    Report(roots[i], i + 1, numThreads);
                }

                // Averages each first-level child's Value by index across all roots; this relies
                // on every root listing its children in the same order as roots[0].
                var avgValues = new List<double>();
                for (int childIndex = 0; childIndex < roots[0].Children.Count; childIndex++)
                {
                    double avg = 0f;
                    foreach (var task in roots)
                    {
                        avg += task.Children[childIndex].Value;
                    }

                    avg /= roots.Count;
                    avgValues.Add(avg);
                }

                // Keeps the root whose child values lie closest, by squared deviation, to those
                // averages, so the result comes from the most typical task.
                bestRoot = roots[0];
                var bestDev = bestRoot.GetChildrenSquareDeviationFrom(avgValues);
                for (int i = 1; i < roots.Count; i++)
                {
                    var dev = roots[i].GetChildrenSquareDeviationFrom(avgValues);
                    if (dev < bestDev)
                    {
                        bestDev = dev;
                        bestRoot = roots[i];
                    }
                }

                Log(
                    $"Choosing Task {roots.IndexOf(bestRoot) + 1} based on average: [{string.Join(", ", avgValues.Select(v => v.ToString("F2")))}]");
            }
            else
            {
                bestRoot = PerformSynchonrousIterations(session, searchingPlayer);
                Report(bestRoot);
            }

            var bestPath = new List<MCSTNode>();
            var rootToLeaf = bestRoot;
            var parentChain = new List<string>() { };
            double value = 0f;
            // Descends one level per pass until a node without children is reached.
            while (rootToLeaf != null && rootToLeaf.Children.Count > 0)
            {
                // Orders children in three bands: successes for the searching player first, then
                // undecided nodes, then opponent successes. Within a band, the searching player's
                // choices rank by highest Value and the opponent's by lowest Value.
                rootToLeaf = rootToLeaf.Children
                    .OrderBy(child =>
                    {
                        if (child.Succeeded)
                        {
                            return child.DecidingPlayer == searchingPlayer ? -1 : 1;
                        }
                        return 0;
                    })
                    .ThenByDescending(child =>
                    {
                        if (child.DecidingPlayer == searchingPlayer)
                        {
                            return child.Value;
                        }
                        return -child.Value;
                    })
                    .FirstOrDefault();

                // Only nodes with a response join the path; value ends as the Value of the last
                // node added.
                if (rootToLeaf != null && rootToLeaf.Response != null)
                {
                    bestPath.Add(rootToLeaf);
                    parentChain.Add($"({rootToLeaf.Id}) {GetResponseAsString(rootToLeaf.Response, rootToLeaf.Parent.Session, rootToLeaf.DecidingPlayer)}");
                    value = rootToLeaf.Value;
                }
            }

            Log("Full best path: " + string.Join(" > ", parentChain) + ": " + value.ToString("F2"));
            // The tree is printed only at Moderate or Verbose.
            if ((int)mLogMode >= (int)LogMode.Moderate)
            {
                PrintTree(bestRoot, bestPath);
            }
            
            return bestPath;
        }

        /// <summary>
        /// Draws the tree with box characters and marks nodes on the best path with "*". Children
        /// are printed only at Verbose, for the root, or for highlighted nodes.
        /// </summary>
        private void PrintTree(MCSTNode node, List<MCSTNode> highlightedNodes = null, string indent = "",
            bool isLast = true)
        {
            // Print the current node

            highlightedNodes ??= new List<MCSTNode>();
            Console.Write(indent);
            if (isLast)
            {
                Console.Write("└─");
                indent += "  ";
            }
            else
            {
                Console.Write("├─");
                indent += "| ";
            }
            // Collapses a chain of single-child pass-priority nodes into one line, after which
            // node refers to the last node of the chain.
            List<MCSTNode> nodes = new List<MCSTNode>(){node};
            while (node.Children.Count == 1 && node.Response is AvailableActionsResponse { ChosenAction: { Type: PlayerActionType.PassPriority } })
            {
                node = node.Children[0];
                nodes.Add(node);
            }

            // The highlight mark is decided by the chain's last node, and it is that node's
            // children that get printed.
            var dash = highlightedNodes.Contains(node) ? "*" : "-";
            if (nodes.Count > 1)
            {
                Console.WriteLine(dash+ "[" + string.Join(", ", nodes.Select(n => n.Id)) + " (" + string.Join(", ", nodes.Select(n => n.DecidingPlayer.ToString()[0])) + ") Pass Priority " + string.Join(", ", nodes.Select(n => n.Value.ToString("F2"))) + " "+(nodes[0].Succeeded?"!":"")+"]");
            }
            else
            {

                Console.WriteLine(dash + node.ToString());
            }
            // Print children
            if ((int)mLogMode > (int)LogMode.Moderate || node.Parent == null || highlightedNodes.Contains(node))
            {
                // Passing isLast for the final child makes it draw └─ and gives its subtree a
                // blank indent instead of a bar.
                for (int i = 0; i < node.Children.Count; i++)
                {
                    PrintTree(node.Children[i], highlightedNodes, indent, i == node.Children.Count - 1);
                }
            }
        }

        /// <summary>
        /// Writes the message only when the configured mode is at least minimumLogMode.
        /// </summary>
        private void Log(string message, LogMode minimumLogMode = LogMode.Concise)
        {
            if (mLogMode >= minimumLogMode)
            {
                Utilities.Log("MCST: " + message);
            }
        }

        /// <summary>
        /// Creates one child per possible response; each child owns a copy of the parent's session
        /// with that response submitted.
        /// </summary>
        private void GenerateChildren(MCSTNode node)
        {
            // Only the root can skip the validity filters, and the root is also never checked for
            // being terminal.
            var needsValidActions = RequireValidRootAction || node.Parent != null;
            var moves = GetPossibleResponsesList(node.Session, node.Response, node.Parent != null, needsValidActions);

            foreach (var response in moves)
            {
                var cSession = node.Session.CreateCopy();
                // The deciding player is read before the response is submitted, because submitting
                // moves the session on to the next request.
                var decidingPlayer = cSession.GetCurrentRequest().DecidingPlayer;
                cSession.SubmitResponse(response);
                var newChild = new MCSTNode((mIdIterator++), cSession, response,
                    decidingPlayer, node);
                node.Children.Add(newChild);
            }
        }

        /// <summary>
        /// Marks success on the node, then adds children unless the depth limit is reached; it
        /// returns the node itself, not a child.
        /// </summary>
        private MCSTNode Expand(MCSTNode node)
        {
            // Success is sticky: once set, whether here or by backpropagation, it is not
            // re-evaluated.
            if (!node.Succeeded)
            {
                node.Succeeded = mCheckSuccess(node.Session, node.Response);
            }

            // Nodes at maximum depth stay leaves and are simulated from directly.
            if (node.Depth >= mMaxDepth)
            {
                Log("Node " + node.Id + " is at max depth", LogMode.Moderate);
                return node;
            }

            GenerateChildren(node);
            if (node.Children.Count > 0)
            {
                Log("Expanded node " + node.Id + " -> " + node.Children.Count + (node.Children.Count == 1 ? " child" : " children") + $" ({string.Join(",",node.Children)})",
                    LogMode.Verbose);
            }

            foreach (var c in node.Children)
            {
                Log(" (" + c.Id + ") "+c.Address+ " " + GetResponseAsString(c.Response, node.Session, node.DecidingPlayer), LogMode.Verbose);
            }

            return node;
        }

        /// <summary>
        /// Descends from the root to the node to simulate, expanding the first unvisited leaf it
        /// reaches.
        /// </summary>
        private MCSTNode Selection(MCSTNode node)
        {
            // Only the very first call reaches this on the root; afterwards the root already has
            // children or visits.
            if (node.Children.Count == 0 && node.Visits < 1)
            {
                return Expand(node);
            }
            while (node.Children.Count > 0)
            {
                // Because LastOrDefault takes the end of a descending-then-ascending order, this
                // picks the child with the lowest Visits/(TotalDescendants+1) ratio, and among
                // ties the one with the highest Value.
                node = node.Children.OrderByDescending(c => c.Visits / (c.TotalDescendants + 1)).ThenBy(c => c.Value).LastOrDefault();
                if (node.Children.Count == 0 && node.Visits < 1)
                {
                    return Expand(node);
                }
            }

            // Reached when the descent ends on a visited leaf, such as one at maximum depth or
            // with no responses left; it is simulated again.
            return node;
        }

        /// <summary>
        /// Builds a readable label for a response; session must be the state before the response
        /// was submitted, since its current request supplies option texts and card titles.
        /// </summary>
        public static string GetResponseAsString(DecisionResponse resp, GameSession session, PlayerSide decidingPlayer)
        {
            if (resp == null)
            {
                return "null";
            }

            // Starts with the first letter of the deciding player's name in parentheses.
            var retval = "(" + decidingPlayer.ToString()[0] + ") ";
            var currentRequest = session.GetCurrentRequest();
            if (resp is AvailableActionsResponse aar)
            {
                retval += aar.ChosenAction.GetAvailableActionString(session.GameState);
            }
            else if (resp is SelectSimpleOptionResponse ssor && currentRequest is SelectSimpleOptionRequest ssorq)
            {
                // Only the first chosen index is shown, looked up in the options of the pending
                // request.
                retval += ssorq.Options[ssor.ChosenIndices[0]];
            }
            else if (resp is ChooseCardsResponse ccr)
            {
                var cardsAsStrings = ccr.ChosenCards.Select(cc => session.GameState.GetInstanceFromId(cc).Info.Title)
                    .ToList();
                retval += "Choose " + string.Join(" & ", cardsAsStrings);
            }
            else if (resp is JackOutOrContinueDecisionResponse jackOut)
            {
                retval += jackOut.Choice.ToString();
            }
            else if (resp is SelectSubroutinesResponse ssr)
            {
                if (ssr.ChosenIndices.Count == 1)
                {
                    retval += "Choose subroutine " + ssr.ChosenIndices[0];
                }
                else
                {
                    retval += "Choose subroutines: " + string.Join(", ", ssr.ChosenIndices);
                }
            }
            else if (resp is SelectCreditSourcesResponse scsr)
            {
                retval += "Use " + string.Join(", ",
                    scsr.ChosenSources.Select(s => s.Amount + " credits from " +
                                                   (s.Type == CreditSourceType.Card
                                                       ? (object)session.GameState.GetInstanceFromId(s.CardId)
                                                       : s.Type.ToString())));
            }
            else
            {
                retval += resp.ToString();
            }

            return retval;
        }

        /// <summary>
        /// Plays random responses from the node's state and returns the highest value met at any
        /// step, not the value of the final state.
        /// </summary>
        private double Simulation(MCSTNode node)
        {
            var session = node.Session.CreateCopy();
            // Unseeded, so rollouts differ from run to run even when the session seeds were set by
            // task.
            var rng = new Random();
            bool succeeded = node.Succeeded;
            // The node's own state counts too, so a rollout that finds no moves still returns this
            // value.
            double best = mCalculateValue(session, node.Response, succeeded);
            

            // Rollout text is built from Moderate upward, but the line that uses it is written
            // only at Verbose.
            var logMode = mLogMode >= LogMode.Moderate;
            var responseString = ". Root";
            if (node.Parent != null)
            {
                if (logMode)
                {
                    responseString = node.Address + " " + GetResponseAsString(node.Response, node.Parent.Session,
                        node.DecidingPlayer);
                }
            }
            var hasParent = node.Parent != null;
            var needsValidActions = RequireValidRootAction || node.Parent != null;
            var moves = GetPossibleResponsesList(session, node.Response, hasParent, needsValidActions);
            // The rollout length is bounded by the remaining depth: a node at depth 2 with a
            // maximum of 5 plays at most 3 random responses.
            for (int runNum = 0; runNum < (mMaxDepth - node.Depth) && moves.Count > 0; runNum++)
            {
                DecisionResponse current = moves[rng.Next(0, moves.Count)];

                if (logMode)
                {
                    responseString += (" > " + GetResponseAsString(current, session,
                        session.GetCurrentRequest().DecidingPlayer));
                    
                }

                session.SubmitResponse(current);
                if (!succeeded)
                {
                    succeeded = mCheckSuccess(session, current);
                }
                // Once any step succeeds, every later step is valued with succeeded set to true.
                var value = mCalculateValue(session, current, succeeded);
                if (value > best)
                {
                    best = value;
                }

                // Later steps always apply the terminal check and the validity filters.
                moves = GetPossibleResponsesList(session, current, true, true);
            }
            
            if (logMode)
            {
                Log($"#{node.Id} (visited {node.Visits + 1}x, {node.TotalDescendants} descendants) {responseString}: {best} [Succeeded={succeeded}]", LogMode.Verbose);
            }

            return best;
        }

        /// <summary>
        /// Walks from the simulated node to the root, updating visits, values and success flags on
        /// each ancestor.
        /// </summary>
        private static void Backpropagation(MCSTNode node, double value, PlayerSide searchingPlayer)
        {
            for (; node != null; node = node.Parent)
            {
                node.Visits += 1;
                // Value is overwritten with the latest result, not averaged.
                node.Value = value;
                // The searching player's choices and forced single-child steps keep a running
                // best: Visits times the larger of the result and the best child Value. For
                // example, 3 visits, result 0.4 and best child 0.6 give 1.8, kept only if above
                // the old TotalValue.
                if (node.DecidingPlayer == searchingPlayer || node.Children.Count == 1)
                {
                    double childMax = double.NegativeInfinity;
                    if (node.Children.Count > 0)
                    {
                        childMax = node.Children.Select(c => c.Value).Max();
                    }
                    node.TotalValue = Math.Max(node.TotalValue, Math.Max(value, childMax) * node.Visits);
                }
                else
                {
                    // Opponent choices simply add each result.
                    node.TotalValue += value;
                }

                // Success rises to a parent when the searching player picks among the children and
                // any of them succeeded, or when every child succeeded.
                if (node.Children.Any(n => n.Succeeded))
                {
                    // The first child's deciding player stands for all siblings; for opponent
                    // choices, one unsucceeded child leaves the parent unmarked, and continue
                    // still moves on to the parent.
                    if (node.Children[0].DecidingPlayer != searchingPlayer && !node.Children.All(n => n.Succeeded))
                    {
                        continue;
                    }

                    node.Succeeded = true;
                }
            }
        }

        /// <summary>
        /// Lists the responses the search may try for the session's pending request; an empty list
        /// means the line ends here.
        /// </summary>
        private List<DecisionResponse> GetPossibleResponsesList(GameSession session, DecisionResponse decision,
            bool useCheckFunction, bool requireValidActions = true)
        {
            var retval = new List<DecisionResponse>();

            // The terminal check runs only when asked, which callers skip for the root.
            if (useCheckFunction && mCheckTerminal(session, decision))
            {
                return retval;
            }

            var decisionRequest = session.GetCurrentRequest();
            if (decisionRequest == null)
            {
                return retval;
            }

            if (decisionRequest is AvailableActionsRequest availableActionsRequest)
            {
                // Wish actions are never offered.
                foreach (var action in availableActionsRequest.Actions.Where(aa => aa.Type != PlayerActionType.Wish)
                             .ToList())
                {
                    if (!requireValidActions || ValidAction(session.GameState, action, availableActionsRequest.Actions))
                    {
                        retval.Add(new AvailableActionsResponse
                        {
                            ChosenAction = action
                        });
                    }
                }
            }

            if (decisionRequest is SelectSimpleOptionRequest ssor)
            {
                for (int i = 0; i < ssor.Options.Count; i++)
                {
                    if (ssor.EnabledOptions[i])
                    {
                        retval.Add(new SelectSimpleOptionResponse()
                        {
                            ChosenIndices = new List<int>() { i }
                        });
                    }
                }
            }

            if (decisionRequest is ChooseCardsRequest ccq)
            {
                // When the strategy hints give an answer for the top rules state of the timing
                // engine, it becomes the only option.
                ChooseCardsResponse bestResponseViaHints = null;
                var engineStack = session.TimingEngine.DEBUG_GetStateStack();
                if (engineStack.Count > 0)
                {
                    var rulesState = engineStack[engineStack.Count - 1];
                    bestResponseViaHints = mCardStrategyHints.GetBestChooseCardsResponseOrNull(
                        session.GameState, rulesState, ccq);
                }
                if (bestResponseViaHints != null)
                {
                    retval.Add(bestResponseViaHints);
                }
                else if (ccq.Constraints == null || ccq.Constraints.Count == 0)
                {
                    // Without constraints, every selection of MinToChoose to MaxToChoose card ids
                    // is offered.
                    foreach (var combination in WeightAlgorithms.UnweightedCombinations(ccq.MinToChoose,
                                 ccq.MaxToChoose,
                                 ccq.OptionIds))
                    {
                        if (!requireValidActions || ValidCards(session.GameState, combination, ccq.Reason))
                        {
                            retval.Add(new ChooseCardsResponse()
                            {
                                ChosenCards = combination
                            });
                        }
                    }
                }
                else if (ccq.Constraints?.Count == 1)
                {
                    // With one constraint, the selections come from MinimalCombinations over the
                    // weights and sum bounds.
                    foreach (var combination in WeightAlgorithms.MinimalCombinations(
                                 ccq.Constraints[0].MinimumSum,
                                 ccq.Constraints[0].MaximumSum,
                                 ccq.OptionIds, ccq.Constraints[0].Weights))
                    {
                        if (!requireValidActions || ValidCards(session.GameState, combination, ccq.Reason))
                        {
                            retval.Add(new ChooseCardsResponse()
                            {
                                ChosenCards = combination
                            });
                        }
                    }
                }
                else
                {
                    // With several constraints, a single random selection is built from the first
                    // constraint only.
                    int minSum = ccq.Constraints[0].MinimumSum;
                    int maxSum = ccq.Constraints[0].MaximumSum;

                    int curSum = 0;
                    var availableWeights = Enumerable.Range(0, ccq.Constraints[0].Weights.Count).ToList();
                    var uniformWeightedResponse = new ChooseCardsResponse()
                    {
                        ChosenCards = new List<int>()
                    };
                    // Draws indices at random without replacement and keeps each one that fits
                    // under maxSum. For example, weights [2,3,4] with bounds 5..6: drawing 4, then
                    // 3 (7 is too much, skipped), then 2 stops at 6.
                    while (curSum < minSum)
                    {
                        // Every weight drawn and none left: take one of the selections that do fit.
                        if (availableWeights.Count == 0) { uniformWeightedResponse.ChosenCards = WeightAlgorithms.MinimalCombinations(minSum, maxSum, ccq.OptionIds, ccq.Constraints[0].Weights).RandomEntry(); break; }
                        // The list holds the index values themselves, so removing by value takes
                        // out exactly the drawn index.
                        var randIndex = availableWeights.RandomEntry();
                        availableWeights.Remove(randIndex);
                        var tryWeight = ccq.Constraints[0].Weights[randIndex];
                        if (curSum + tryWeight <= maxSum)
                        {
                            curSum += tryWeight;
                            uniformWeightedResponse.ChosenCards.Add(ccq.OptionIds[randIndex]);
                        }
                    }
                    // This branch always adds exactly one response.
                    retval.Add(uniformWeightedResponse);
                }
            }

            if (decisionRequest is JackOutOrContinueDecisionRequest)
            {
                // Continue is always offered; JackOut only when allowed.
                if (AllowJackOut)
                {
                    retval.Add(new JackOutOrContinueDecisionResponse()
                    {
                        Choice = JackOutDecision.JackOut
                    });
                }

                retval.Add(new JackOutOrContinueDecisionResponse()
                {
                    Choice = JackOutDecision.Continue
                });
            }

            if (decisionRequest is NumericDecisionRequest ndr)
            {
                // Every integer from Minimum to Maximum inclusive becomes an option.
                for (int num = ndr.Minimum; num <= ndr.Maximum; num++)
                {
                    retval.Add(new NumericDecisionResponse()
                    {
                        Value = num
                    });
                }
            }

            if (decisionRequest is SelectServerRequest ssr)
            {
                foreach (var sid in ssr.OptionIds)
                {
                    retval.Add(new SelectServerResponse()
                    {
                        Choice = sid
                    });
                }
            }

            // Makes one random pick instead of listing every access order; KnownCardId stays -1
            // unless a known card type is drawn.
            if (decisionRequest is ChooseNextAccessRequest cnar)
            {
                var choiceType = cnar.AvailableTypes.RandomEntry();
                int choice = -1;
                if (choiceType == NextAccessChoiceType.KnownCard)
                {
                    choice = cnar.KnownCardIds.RandomEntry();
                }

                retval.Add(new ChooseNextAccessResponse()
                {
                    ChoiceType = choiceType,
                    KnownCardId = choice
                });
            }

            // Builds a single payment: card sources in listed order, each card at most once, then
            // the pool for the rest. Paying 5 with cards worth 2 and 1 gives 2, then 1, then 2
            // from the pool.
            if (decisionRequest is SelectCreditSourcesRequest scsr)
            {
                SelectCreditSourcesResponse resp = new()
                {
                    ChosenSources = new List<CreditSource>(),
                };
                int needed = scsr.AmountToPay;
                while (needed > 0)
                {
                    // A card already in the payment is skipped, so the loop moves on to the next
                    // card or falls through to the pool.
                    var source = scsr.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Card &&
                                                                         src.Amount > 0 &&
                                                                         !resp.ChosenSources.Any(chosen =>
                                                                             chosen.CardId == src.CardId));
                    if (source != null)
                    {
                        var amount = Math.Min(needed, source.Amount);
                        var cs = new CreditSource()
                        {
                            Amount = amount,
                            CardId = source.CardId,
                            Type = source.Type
                        };
                        resp.ChosenSources.Add(cs);
                        needed -= amount;
                    }
                    else
                    {
                        // The pool must cover whatever remains in one step; the assertion checks
                        // that nothing is left owing.
                        var pool = scsr.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Pool);
                        var amount = Math.Min(needed, pool.Amount);
                        var cs = new CreditSource()
                        {
                            Amount = amount,
                            Type = CreditSourceType.Pool
                        };
                        resp.ChosenSources.Add(cs);
                        needed -= amount;
                        Asserts.True(needed == 0,"");
                    }
                }
                
                retval.Add(resp);
            }

            // Handles a request for exactly one card's subroutines, since Single accepts only one
            // options list.
            if (decisionRequest is SelectSubroutinesRequest ssrq)
            {
                List<int> alreadyAssuredBreakableSubroutines = new();
                if (ssrq.MaxBreakSet != null)
                {
                    alreadyAssuredBreakableSubroutines = ssrq.MaxBreakSet.ToList();
                }
                // take lists the options outside MaxBreakSet.
                var take = ssrq.OptionsPerCard.Single().Except(alreadyAssuredBreakableSubroutines).ToList();
                var choiceFrom = ssrq.OptionsPerCard.Single().ToList();
                var _ = ssrq.MaxBreaksFromSet;
                // Caps the selection size at the options outside the set plus the allowed breaks
                // from it, and at Maximum. For example, options 0-3, set [2,3], 1 break from the
                // set and Maximum 4 give min(2+1, 4) = 3.
                var maxMax = Math.Min(take.Count + ssrq.MaxBreaksFromSet, ssrq.Maximum);
                foreach (var subs in GenerateCombinations(choiceFrom, ssrq.Minimum, maxMax))
                {
                    var subResp = SelectSubroutinesResponse.FromRequestAndSubList(ssrq, subs);
                    // Every candidate from Minimum up to that size is kept only if the request
                    // accepts it for this session.
                    if (ssrq.IsSatisfiedBy(subResp, session))
                    {
                        retval.Add(subResp);
                    }
                }
            }
            
            if (decisionRequest is SelectCardNameRequest scnr)
            {
                // Offers one random distinct title from the supported cards, limited to the
                // required type (None meaning any) and excluding prohibited names.
                var names = mCardDatabase.GetSupportedCards().Where(ci => scnr.CardTypeRestriction == CardType.None || scnr.CardTypeRestriction == ci.Type)
                    .Where(ci => scnr.ProhibitedCardNames == null || !scnr.ProhibitedCardNames.Contains(ci.Title)).Select(ci => ci.Title).Distinct().ToList();

                retval.Add(new SelectCardNameResponse()
                {
                    Name = names.RandomEntry()
                });
            }
            
            
            return retval;
        }
        
        /// <summary>
        /// Returns every subset of the input, in input order, for each size from minToChoose to
        /// maxToChoose. For [a,b,c] with sizes 1..2: [a],[b],[c],[a,b],[a,c],[b,c].
        /// </summary>
        private static List<List<int>> GenerateCombinations(List<int> inputList, int minToChoose, int maxToChoose)
        {
            List<List<int>> result = new List<List<int>>();
            List<int> currentCombination = new List<int>();

            for (int c = minToChoose; c <= maxToChoose; c++)
            {
                GenerateCombinationsHelper(inputList, c, 0, currentCombination, result);
            }
            
            return result;
        }

        /// <summary>
        /// Backtracking: adds one element at or after startIndex, recurses for the remaining count,
        /// then removes it again so the shared list is restored.
        /// </summary>
        private static void GenerateCombinationsHelper(List<int> inputList, int chooseCount, int startIndex, List<int> currentCombination,
            List<List<int>> result)
        {
            // A size of 0 adds the empty selection; sizes above the input length add nothing.
            if (chooseCount == 0)
            {
                // Stores a copy, because currentCombination keeps changing as the recursion
                // continues.
                result.Add(new List<int>(currentCombination));
                return;
            }

            for (int i = startIndex; i < inputList.Count; i++)
            {
                currentCombination.Add(inputList[i]);
                GenerateCombinationsHelper(inputList, chooseCount - 1, i + 1, currentCombination, result);
                currentCombination.RemoveAt(currentCombination.Count - 1);
            }
        }
    }
}
