/*
 * Lays out a card-game board in two passes over a tree of nodes. Each Layout call lays out a
 * node's children first, places them relative to the node's own origin and stores the node's size
 * in mSize. ExtractPositions then walks down the same tree, adding each parent's absolute origin
 * to a child's Position, and records every card instance's absolute position in one shared
 * dictionary while ComputeRect is given each node's origin. Layout must therefore run before
 * ExtractPositions, with the same PlayerSide where a method takes one. The side reverses the
 * vertical stacking: on the Corporation side a server's root sits at y 0 with its ice at larger y,
 * and on the Runner side the order is flipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Client;
using Netrunner.Protocol;
using System;

namespace LayoutNodes
{
    /// <summary>
    /// A single row of card groups placed edge to edge with no padding.
    /// </summary>
    public class CentralRoot : LayoutNode
    {
        public List<CardGroup> Cards = new List<CardGroup>();

        /// <summary>
        /// Each group is laid out before its size is read, so widths are current; with widths 1 and
        /// 1.5 the groups land at x 0 and 1 and the row is 2.5 wide. On the Runner side every group
        /// is raised 0.1 in y.
        /// </summary>
        public void Layout(PlayerSide side)
        {
            // Horizontal layout
            float xOffset = 0f;
            foreach (CardGroup card in Cards)
            {
                card.Layout();
                card.Position = new Vector3(xOffset, side == PlayerSide.Runner ? 0.1f : 0.0f, 0f);
                xOffset += card.GetSize().x;
            }

            // The Any guard is needed because Max throws on an empty sequence; an empty root is 0
            // by 0, otherwise its height is the tallest group plus 0.1.
            mSize = new Vector2(xOffset, Cards.Any() ? Cards.Max(cg => cg.GetSize().y) + 0.1f : 0);
        }

        /// <summary>
        /// The parent's absolute origin plus this node's Position becomes the origin that every
        /// child offset is added to.
        /// </summary>
        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            foreach (CardGroup card in Cards)
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// Stacks a root row, an identity card group and an ice column, with the identity always in the
    /// middle.
    /// </summary>
    public class HQ : LayoutNode
    {
        public int ServerId;
        public IceColumn IceColumn = new IceColumn();
        public CentralRoot Root = new CentralRoot();
        public CardGroup Identity;

        /// <summary>
        /// Children are laid out first, then each is centred in the widest one; with root 2, ice 1
        /// and identity 1 wide, ice and identity get x 0.5.
        /// </summary>
        public void Layout(PlayerSide side)
        {
            IceColumn.Layout(side);
            Root.Layout(side);
            // Identity has no initializer, so it must be assigned before Layout is called.
            Identity.Layout();

            float rootWidth = Root.GetSize().x;
            float iceWidth = IceColumn.GetSize().x;
            float identityWidth = Identity.GetSize().x;

            float max = Mathf.Max(rootWidth, iceWidth, identityWidth);
            Root.Position.x = (max - rootWidth) * 0.5f;
            IceColumn.Position.x = (max - iceWidth) * 0.5f;
            Identity.Position.x = (max - identityWidth) * 0.5f;

            // These local functions set only the y positions; the x positions above hold for both
            // orders.
            void RootIceIdentityLayout()
            {
                Root.Position.y = 0f;
                Identity.Position.y = Root.GetSize().y;
                IceColumn.Position.y = Root.GetSize().y + Identity.GetSize().y;
            }

            void IceIdentityRootLayout()
            {
                IceColumn.Position.y = 0f;
                Identity.Position.y = IceColumn.GetSize().y;
                Root.Position.y = IceColumn.GetSize().y + Identity.GetSize().y;
            }
            
            if (side == PlayerSide.Corporation)
            {
                RootIceIdentityLayout();
            }
            else
            {
                IceIdentityRootLayout();
            }

            // Height is the plain sum of the three children, since they are stacked without gaps.
            mSize = new Vector2(max, Identity.GetSize().y + IceColumn.GetSize().y + Root.GetSize().y);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            // Every child writes into the same dictionary; an instance id already present makes
            // Add throw, so the dictionary must not hold earlier results.
            Identity.ExtractPositions(parentOffset, dictionary);
            IceColumn.ExtractPositions(parentOffset, dictionary);
            Root.ExtractPositions(parentOffset, dictionary);
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// Like HQ without an identity, but a 1-by-1 gap is left between root and ice for a
    /// placeholder.
    /// </summary>
    public class RnD : LayoutNode
    {
        public int ServerId;
        public IceColumn IceColumn = new IceColumn();
        public CentralRoot Root = new CentralRoot();
        public Rect PlaceholderLocation;

        public void Layout(PlayerSide side)
        {
            IceColumn.Layout(side);
            Root.Layout(side);

            float rootWidth = Root.GetSize().x;
            float iceWidth = IceColumn.GetSize().x;

            // The floor of 1 keeps the node at least as wide as the 1-wide placeholder.
            float max = Mathf.Max(rootWidth, iceWidth, 1f);
            Root.Position.x = (max - rootWidth) * 0.5f;
            IceColumn.Position.x = (max - iceWidth) * 0.5f;
            
            if (side == PlayerSide.Corporation)
            {
                Root.Position.y = 0f;
                // The extra 1f is the placeholder gap; the Runner branch leaves the same gap above
                // the ice.
                IceColumn.Position.y = Root.GetSize().y + 1f;
            }
            else
            {
                IceColumn.Position.y = 0f;
                Root.Position.y = IceColumn.GetSize().y + 1f;
            }
            mSize = new Vector2(max, 1f + IceColumn.GetSize().y + Root.GetSize().y);
        }

        /// <summary>
        /// The side passed here must match the one given to Layout, or the placeholder lands
        /// outside the gap.
        /// </summary>
        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary, PlayerSide side)
        {
            Vector3 parentOffset = parentPos + Position;
            // The placeholder is centred horizontally (width 3 gives x offset 1) and starts at the
            // top of whichever child sits at y 0.
            PlaceholderLocation = new Rect(parentOffset.x + (GetSize().x - 1f) * 0.5f, parentOffset.y + (side == PlayerSide.Corporation ? Root.GetSize().y : IceColumn.GetSize().y), 1f, 1f);
            IceColumn.ExtractPositions(parentOffset, dictionary);
            Root.ExtractPositions(parentOffset, dictionary);
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// A fanned discard pile: face-down groups come first, then the rest, each step shifted 0.05 to
    /// the left.
    /// </summary>
    public class ArchivesDiscard : LayoutNode
    {
        public List<CardGroup> DiscardPile = new List<CardGroup>();

        public void Layout(PlayerSide side)
        {
            // An empty pile still reports a 1-by-1 size.
            float maxHeight = 1f;
            float width = 1f;
            if (DiscardPile.Count > 0)
            {
                float zOffset = 0;
                // The two filters split the pile in two, so this count is the pile size n;
                // starting at 0.05 * n puts the first card at 0.05 * (n - 1) and the last at 0, so
                // 3 cards sit at 0.1, 0.05 and 0.
                float xOffset = 0.05f * DiscardPile.Where(cg => cg.Card.CardState == CardState.FaceDown).Concat(DiscardPile.Where(cg => !(cg.Card.CardState == CardState.FaceDown))).Count();
                foreach (CardGroup card in DiscardPile.Where(cg => cg.Card.CardState == CardState.FaceDown).Concat(DiscardPile.Where(cg => !(cg.Card.CardState == CardState.FaceDown))))
                {
                    xOffset -= 0.05f;
                    card.Layout();
                    card.Position = new Vector3(xOffset, 0, zOffset);
                    // Each later card is placed 0.003 lower in z, so overlapping cards get
                    // distinct depths.
                    zOffset -= 0.003f;
                    if (card.GetSize().y > maxHeight)
                    {
                        maxHeight = card.GetSize().y;
                    }
                }
                // Width comes from the count alone, one unit plus 0.05 per extra card (1.1 for 3
                // cards); the groups' own widths don't enter it.
                width = 0.05f*(DiscardPile.Where(cg => cg.Card.CardState == CardState.FaceDown).Concat(DiscardPile.Where(cg => !(cg.Card.CardState == CardState.FaceDown))).Count()-1) + 1;
            }
            mSize = new Vector2(width, maxHeight);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            // Positions were already stored per group, so walking the list in its own order gives
            // the same result as the sorted order used in Layout.
            foreach (CardGroup card in DiscardPile)
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// Stacks root, discard fan and ice column, with the discard fan always in the middle.
    /// </summary>
    public class Archives : LayoutNode
    {
        public int ServerId;
        public IceColumn IceColumn = new IceColumn();
        public ArchivesDiscard DiscardPile = new ArchivesDiscard();
        public CentralRoot Root = new CentralRoot();
        public Rect PlaceholderLocation;

        public void Layout(PlayerSide side)
        {
            IceColumn.Layout(side);
            Root.Layout(side);
            DiscardPile.Layout(side);
            
            float rootWidth = Root.GetSize().x;
            float iceWidth = IceColumn.GetSize().x;
            float discardWidth = DiscardPile.GetSize().x;

            float max = Mathf.Max(rootWidth, iceWidth, discardWidth);
            Root.Position.x = (max - rootWidth) * 0.5f;
            IceColumn.Position.x = (max - iceWidth) * 0.5f;
            DiscardPile.Position.x = (max - discardWidth) * 0.5f;

            // Corporation: root at 0, discard at the root's height, ice above both; Runner: ice at
            // 0, discard above the ice, root on top.
            float discardYPos = side == PlayerSide.Corporation ? Root.GetSize().y : IceColumn.GetSize().y;
            float iceYPos =     side == PlayerSide.Corporation ? Root.GetSize().y + DiscardPile.GetSize().y : 0;
            float rootYPos =    side == PlayerSide.Corporation ? 0 : IceColumn.GetSize().y + DiscardPile.GetSize().y;
            IceColumn.Position.y = iceYPos;
            Root.Position.y = rootYPos;
            DiscardPile.Position.y = discardYPos;
            
            mSize = new Vector2(max, Root.GetSize().y + DiscardPile.GetSize().y + IceColumn.GetSize().y);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary, PlayerSide side)
        {
            Vector3 parentOffset = parentPos + Position;
            // The placeholder is 1 by 1 and starts at the top of the lower child, the same y where
            // the discard fan begins.
            PlaceholderLocation = new Rect(parentOffset.x + (GetSize().x - 1f) * 0.5f, parentOffset.y + (side == PlayerSide.Corporation ? Root.GetSize().y : IceColumn.GetSize().y), 1f, 1f);
            IceColumn.ExtractPositions(parentOffset, dictionary);
            Root.ExtractPositions(parentOffset, dictionary);
            DiscardPile.ExtractPositions(parentOffset, dictionary);
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// A remote server: an ice column plus a padding-free row of cards, stacked with no gap.
    /// </summary>
    public class RemoteServer : LayoutNode
    {
        public int ServerId;
        public IceColumn IceColumn = new IceColumn();
        public DumbHorizontalLayout Root = new DumbHorizontalLayout(0f);

        public void Layout(PlayerSide side)
        {
            IceColumn.Layout(side);
            Root.Layout();

            // Corporation puts the root row at y 0 and the ice above it; Runner puts the ice at y
            // 0.
            var ice_yOffset = side == PlayerSide.Corporation ? Root.GetSize().y : 0;
            var root_yOffset = side == PlayerSide.Corporation ? 0 : IceColumn.GetSize().y;

            var iceWidth = IceColumn.GetSize().x;
            var rootWidth = Root.GetSize().x;

            var maxWidth = Math.Max(iceWidth, rootWidth);

            // Both children are centred in the wider one; the narrower is shifted right by half
            // the difference.
            var iceXOffset = (maxWidth - iceWidth) * 0.5f;
            var rootXOffset = (maxWidth - rootWidth) * 0.5f;

            IceColumn.Position = new Vector3(iceXOffset, ice_yOffset, 0);
            Root.Position = new Vector3(rootXOffset, root_yOffset, 0);

            mSize = new Vector2(maxWidth, IceColumn.GetSize().y + Root.GetSize().y);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            IceColumn.ExtractPositions(parentOffset, dictionary);
            Root.ExtractPositions(parentOffset, dictionary);
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// A row of card groups with a fixed gap of mPadding between neighbours.
    /// </summary>
    public class DumbHorizontalLayout : LayoutNode
    {
        public List<CardGroup> Cards = new List<CardGroup>();
        private float mPadding;

        public DumbHorizontalLayout(float padding)
        {
            mPadding = padding;
        }

        public void Layout()
        {
            // Horizontal layout
            float xOffset = 0f;
            foreach (CardGroup card in Cards)
            {
                card.Layout();
                card.Position = new Vector3(xOffset, 0f, 0f);
                xOffset += card.GetSize().x + mPadding;
            }
            // The padding added after the last group is removed; with padding 0.1 and two 1-wide
            // groups the positions are 0 and 1.1 and the width is 2.1.
            if (Cards.Any())
            {
                xOffset -= mPadding;
            }

            var textBoxHeight = Cards.Any() ? Cards.Max(cg => cg.GetSize().y) : 0f;
            // Height never falls below 1, even with no cards, while width is then 0.
            var height = Math.Max(textBoxHeight, 1f);
            mSize = new Vector3(xOffset, height, 0f);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            foreach (CardGroup card in Cards)
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// An overlapping pile in which each group is shifted mOffset in x and 0.1 lower in z than the
    /// one before.
    /// </summary>
    public class DumbPiledLayout : LayoutNode
    {
        public List<CardGroup> Cards = new List<CardGroup>();
        private float mOffset;

        public DumbPiledLayout(float offset)
        {
            mOffset = offset;
        }

        public void Layout()
        {
            float xOffset = 0f;
            float zOffset = 0f;
            float lastX = 0f;
            foreach (CardGroup card in Cards)
            {
                card.Layout();
                card.Position = new Vector3(xOffset, 0f, zOffset);
                // Width ends at the right edge of the last group: with mOffset 0.3 and three
                // 1-wide groups it is 0.6 + 1 = 1.6, and 0 when empty; height is fixed at 1.2.
                lastX = xOffset + card.GetSize().x;
                xOffset += mOffset;
                zOffset -= .1f;
            }
            mSize = new Vector3(lastX, 1.2f, 0f);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;

            foreach (CardGroup card in Cards)
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// Same fan as ArchivesDiscard but in list order, with no face-down sorting and a fixed height
    /// of 1.2.
    /// </summary>
    public class Heap : LayoutNode
    {
        public List<CardGroup> DiscardPile = new List<CardGroup>();

        public void Layout(PlayerSide side)
        {
            float width = 1;
            if (DiscardPile.Count > 0)
            {
                float zOffset = 0;
                float xOffset = 0.05f * DiscardPile.Count;
                foreach (CardGroup card in DiscardPile)
                {
                    xOffset -= 0.05f;
                    card.Layout();
                    card.Position = new Vector3(xOffset, 0, zOffset);
                    zOffset -= 0.003f;
                }
                width = 0.05f * (DiscardPile.Count - 1) + 1;
            }
            mSize = new Vector2(width, 1.2f);
        }

        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            foreach (CardGroup card in DiscardPile)
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// Two rows: programs, and hardware followed by resources. Groups of any other type are laid
    /// out but never positioned or counted in the size, yet ExtractPositions still records them at
    /// their existing Position.
    /// </summary>
    public class Rig : LayoutNode
    {
        public List<CardGroup> Cards = new List<CardGroup>();

        public void Layout(PlayerSide side)
        {
            List<CardGroup> programs = Cards.Where(cg => cg.Card.Info.Type == CardType.Program).ToList();
            List<CardGroup> hardware = Cards.Where(cg => cg.Card.Info.Type == CardType.Hardware).ToList();
            List<CardGroup> resources = Cards.Where(cg => cg.Card.Info.Type == CardType.Resource).ToList();
            List<CardGroup> bottom = hardware.Concat(resources).ToList();

            foreach (CardGroup card in Cards)
            {
                card.Layout();
            }

            // Each row is the sum of its widths plus 0.1 per gap; the Max with 0 keeps an empty
            // row at 0 instead of -0.1.
            float programWidth = programs.Sum(cg => cg.GetSize().x) + Mathf.Max(0, 0.1f * (programs.Count - 1));
            float bottomWidth = bottom.Sum(cg => cg.GetSize().x) + Mathf.Max(0, 0.1f * (bottom.Count - 1));

            float totalWidth = Mathf.Max(programWidth, bottomWidth);

            // DefaultIfEmpty makes an empty row's height 0 instead of letting Max throw.
            float maxProgramHeight = programs.Select(cg => cg.GetSize().y).DefaultIfEmpty().Max();
            float maxBottomHeight = bottom.Select(cg => cg.GetSize().y).DefaultIfEmpty().Max();
            float maxHeight = maxProgramHeight + maxBottomHeight;

            // Start by assuming someone has both to keep consistent with how things were with 2 rows
            float yOffset;
            float yOffsetProgram = 0;

            // Runner: hardware and resources at y 0, programs raised by the tallest of them plus
            // 0.1. Corporation: programs at y 0 and the other row raised by the same amount, but
            // only if there are programs.
            if (side == PlayerSide.Runner)
            {
                yOffset = 0;
                // If someone has both, yOffset needs to be maxBottomHeight plus spacing
                if (bottom.Any())
                {
                    yOffsetProgram = maxBottomHeight + .1f;
                }
                else
                {
                    yOffsetProgram = 0;
                }
            }
            else
            {
                yOffsetProgram = 0;
                if (programs.Any())
                {
                    yOffset = maxBottomHeight + .1f;
                }
                else
                {
                    yOffset = 0;
                }
            }

            // Horizontal layout
            float xOffset = 0f;
            foreach (CardGroup card in bottom)
            {
                card.Layout();
                card.Position = new Vector3(xOffset, yOffset, 0f);
                xOffset += card.GetSize().x + .1f;
            }
            xOffset = 0;
            foreach (CardGroup card in programs)
            {
                card.Layout();
                card.Position = new Vector3(xOffset, yOffsetProgram, 0f);
                xOffset += card.GetSize().x + .1f;
            }

            // With both rows 1 high the height is 1 + 1 + 0.1 = 2.1; with one row it is that row's
            // height, and with none it is 0.
            var height = maxHeight + .1f;

            if (!programs.Any() && !bottom.Any())
            {
                height = 0f;
            }
            else if (!programs.Any())
            {
                height = maxBottomHeight;
            }
            else if (!bottom.Any())
            {
                height = maxProgramHeight;
            }
            
            mSize = new Vector3(totalWidth, height, 0f);
        }
        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            foreach (CardGroup card in Cards)
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// Stacks played cards and then nested encounters in one column at x 0. Despite its name,
    /// xOffset accumulates y, and the width is fixed at 1.
    /// </summary>
    public class PlayArea : LayoutNode
    {
        public List<CardGroup> PlayedCards = new List<CardGroup>();
        public List<CardGroup> NestedEncounters = new List<CardGroup>();
        
        public void Layout()
        {
            float xOffset = 0;
            foreach (CardGroup card in PlayedCards.Concat(NestedEncounters))
            {
                card.Layout();
                card.Position = new Vector3(0, xOffset, 0);
                xOffset += card.GetSize().y;
            }
            mSize = new Vector3(1, xOffset, 0);
        }
        public void ExtractPositions(Vector3 parentPos, Dictionary<int, Vector3> dictionary)
        {
            Vector3 parentOffset = parentPos + Position;
            foreach (CardGroup card in PlayedCards.Concat(NestedEncounters))
            {
                card.ExtractPositions(parentOffset, dictionary);
            }
            ComputeRect(parentOffset);
        }
    }

    /// <summary>
    /// One card with its attached cards laid in a line to its right; the size is the summed widths
    /// by the tallest height.
    /// </summary>
    public class CardGroup : LayoutNode
    {
        public ClientCardInstance Card;
        public List<ClientCardInstance> AttachedCards = new List<ClientCardInstance>();

        public void Layout()
        {
            // Card is appended to the list, so it is never empty and heights.Max cannot throw;
            // order doesn't matter for a sum and a max.
            List<float> widths = AttachedCards.Append(Card).Select(cci => CardWidth(cci)).ToList();
            List<float> heights = AttachedCards.Append(Card).Select(cci => CardHeight(cci)).ToList();

            float totalLength = widths.Sum();
            float totalHeight = heights.Max();

            mSize = new Vector2(totalLength, totalHeight);
        }

        /// <summary>
        /// Card goes at the group's origin, and each attached card is offset by the width of the
        /// card before it: widths 1 and 0.5 put Card at x, the first attachment at x + 1 and the
        /// second at x + 1.5.
        /// </summary>
        public void ExtractPositions(Vector3 parentOffset, Dictionary<int, Vector3> dictionary)
        {
            Vector3 absolutePosition = parentOffset + Position;

            // The rect uses the group's absolute origin before the per-card offsets are applied.
            ComputeRect(absolutePosition);

            Vector3 location = absolutePosition;
            float width = CardWidth(Card);
            // Dictionary.Add throws if the instance id is already present, so each card may appear
            // only once in the whole tree.
            dictionary.Add(Card.InstanceId, location);
            foreach (ClientCardInstance attached in AttachedCards)
            {
                location.x += width;
                dictionary.Add(attached.InstanceId, location);
                width = CardWidth(attached);
            }
        }
    }
}
