/*
 * Holds one node of a Monte Carlo search tree: the response a player chose, the game session it
 * leads to, and running value statistics. Building a node adds one to the descendant count of each
 * ancestor and copies depth, dotted address, searching player and success flag from its parent, so
 * a parent must exist before its children. The mean value is derived from TotalValue and Visits,
 * which callers update.
 */
using System;
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public class MCSTNode
    {
        public PlayerSide DecidingPlayer;

        /// <summary>
        /// Fixed at the root's deciding player and passed unchanged to every node below it.
        /// </summary>
        private readonly PlayerSide SearchingPlayer;
        public DecisionResponse Response;

        public GameSession Session;

        public int Visits;
        public double TotalValue;
        public double MinValue;
        public double MaxValue;
        public int TotalDescendants;

        public MCSTNode Parent;
        public List<MCSTNode> Children;
        public int Id;
        public int Depth;
        public String Address;
        public bool Succeeded;

        public MCSTNode(int idIterator, GameSession gameSession, DecisionResponse response, PlayerSide decidingPlayer, MCSTNode parent = null)
        {
            this.Visits = 0;
            this.TotalValue = 0;
            this.MinValue = double.PositiveInfinity;
            this.MaxValue = double.NegativeInfinity;
            this.TotalDescendants = 0;
            this.Parent = parent;

            // Walks up to the root, so adding a node under a depth-2 parent raises three counts.
            for (MCSTNode currentParent = parent; currentParent != null; currentParent = currentParent.Parent)
            {
                currentParent.TotalDescendants += 1;
            }

            this.Children = new List<MCSTNode>();
            this.Response = response;
            this.DecidingPlayer = decidingPlayer;
            this.SearchingPlayer = this.Parent == null ? this.DecidingPlayer : this.Parent.SearchingPlayer;
            this.Session = gameSession;
            this.Id = idIterator;
            this.Depth = Parent == null ? 0 : Parent.Depth + 1;

            // Root is "", a child with Id 3 is ".3", and its child with Id 5 is ".3.5".
            this.Address = this.Parent == null ? "" : this.Parent.Address + "." + this.Id;
            // Copied once at creation, so later changes to the parent's flag do not reach existing
            // children.
            this.Succeeded = this.Parent?.Succeeded ?? false;

        }

        public double Value {
            get
            {
                // Unvisited nodes report 0 rather than dividing by zero.
                if (this.Visits <= 0)
                {
                    return 0;
                }

                double value = this.TotalValue / this.Visits;
                return value;
            }
            set
            {
                // The setter keeps no value of its own; it only widens MinValue and MaxValue.
                if (value < MinValue)
                {
                    MinValue = value;
                }

                if (value > MaxValue)
                {
                    MaxValue = value;
                }
            }
        }

        public override string ToString()
        {
            string success = this.Succeeded ? "!" : "";
            if (this.Parent == null)
            {
                return "Root";
            }
            // Formatted against the parent's session, the state in which the response was chosen.
            string response = MonteCarloSearchTree.GetResponseAsString(this.Response, Parent.Session, this.DecidingPlayer);
            return ($"[{this.Id} {response} {this.Value:F2} {success}] ");
        }

        public double GetChildrenSquareDeviationFrom(List<double> values)
        {
            if (values.Count != Children.Count)
            {
                throw new Exception("Deviation calculation requires equal length arrays");
            }

            double deviation = 0;
            for (int index = 0; index < this.Children.Count; index++)
            {
                // Children and values are paired by index; children worth 1 and 3 against 2 and 2
                // give 1 + 1 = 2.
                deviation += (this.Children[index].Value - values[index]) * (this.Children[index].Value - values[index]);
            }

            return deviation;
        }
    }
}
