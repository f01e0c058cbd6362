/*
 * Builds a LayoutNodes.Game tree from a ClientGameState snapshot in the constructor. The tree
 * holds the rig, identities, each server's ice and installed cards, discard piles, score areas,
 * played cards, nested encounters, accessed cards and an optional preview card. It then lays the
 * tree out for the viewing side and stores the resulting card positions. After that, the instance
 * answers geometry queries: placeholder and breach rects, server rects by id, and which server
 * contains a point. The CardObjectCache passed in is kept in a static field, so every instance
 * uses the cache of the most recently constructed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Client;
using Netrunner.Protocol;
using UnityEngine;

public class DisplayState
{
    /// <summary>
    /// Filled once, at the end of the constructor, from the laid-out tree.
    /// </summary>
    public  Dictionary<int, Vector3> CardPositions { get; private set; }

    private LayoutNodes.Game mGameLayout;

    private ClientGameState mGameState;
    /// <summary>
    /// Static and overwritten by each constructor call, so it is shared by all instances.
    /// </summary>
    public static CardObjectCache sCardObjectCache;

    public Rect GetPlaceholderRnDRect()
    {
        return mGameLayout.CorpArea.RnD.PlaceholderLocation;
    }
    
    public Rect GetPlaceholderArchivesRect()
    {
        return mGameLayout.CorpArea.Archives.PlaceholderLocation;
    }

    public Rect GetPlaceholderStackRect()
    {
        return mGameLayout.RunnerArea.StackPlaceholderLocation;
    }

    public Rect GetPlaceholderHeapRect()
    {
        return mGameLayout.RunnerArea.HeapPlaceholderLocation;
    }

    public Rect GetNewRemoteRect()
    {
        return mGameLayout.CorpArea.NewRemotePlaceholder;
    }

    /// <summary>
    /// Combines the rect of HQ's identity card with the rect of HQ's root cards.
    /// </summary>
    public Rect GetHQBreachArea()
    {
        return UnityUtilities.GetCombinedRect(
            mGameLayout.CorpArea.HQ.Identity.GetRect(),
            mGameLayout.CorpArea.HQ.Root.GetRect());
    }

    public Rect GetRnDBreachArea()
    {
        return UnityUtilities.GetCombinedRect(
            mGameLayout.CorpArea.RnD.PlaceholderLocation,
            mGameLayout.CorpArea.RnD.Root.GetRect());
    }

    public Rect GetArchivesBreachArea()
    {
        return UnityUtilities.GetCombinedRect(
            mGameLayout.CorpArea.Archives.DiscardPile.GetRect(),
            mGameLayout.CorpArea.Archives.Root.GetRect());
    }

    /// <summary>
    /// remoteIndex indexes RemoteServers, which the constructor fills in the order the remote
    /// servers appear in gameState.Servers.
    /// </summary>
    public Rect GetRemoteBreachArea(int remoteIndex)
    {
        return mGameLayout.CorpArea.RemoteServers[remoteIndex].Root.GetRect();
    }

    /// <summary>
    /// r starts as Rect.zero, and that value is returned for any server type that reaches the
    /// Unreachable branch without it throwing.
    /// </summary>
    public Rect GetBreachArea(ClientCorpServer server)
    {
        var r = Rect.zero;
        if (server.ServerType == ServerType.Archives)
        {
            r = GetArchivesBreachArea();
        }
        else if (server.ServerType == ServerType.RnD)
        {
            r = GetRnDBreachArea();
        }
        else if (server.ServerType == ServerType.HQ)
        {
            r = GetHQBreachArea();
        }
        else if (server.ServerType == ServerType.Remote)
        {
            r = GetRemoteBreachArea(server.RemoteServerIndex);
        }
        else
        {
            Asserts.Unreachable();
        }
        return r;
    }

    public Rect GetServerContentRect(ClientCorpServer server)
    {
        // HQ's content is the corp identity card, so its CardObject must already exist in the
        // cache before this is called.
        if (server.ServerType == ServerType.HQ)
        {
            return sCardObjectCache.GetCardObjectOrNull(mGameState.CorpId.InstanceId).GetRect();
        }
        else if (server.ServerType == ServerType.RnD)
        {
            return GetPlaceholderRnDRect();
        }
        else if (server.ServerType == ServerType.Archives)
        {
            return GetPlaceholderArchivesRect();
        }
        else if (server.ServerType == ServerType.Remote)
        {
            // A remote with installed cards uses the rect of its first installed card, which must
            // already be cached.
            if (server.Installed.Any())
            {
                return sCardObjectCache.GetCardObjectOrNull(server.Installed[0].InstanceId).GetRect();
            }
            // An empty remote falls back to its root rect via GetBreachArea.
            return GetBreachArea(server);
        }
        // Any server type other than the four handled above throws.
        throw new Exception();
    }
    /// <summary>
    /// Size of the whole layout, valid after the constructor has run Layout.
    /// </summary>
    public  float GetWidth()
    {
        return mGameLayout.GetSize().x;
    }

    public  float GetHeight()
    {
        return mGameLayout.GetSize().y;
    }

    public DisplayState(ClientGameState gameState, PlayerSide side, ClientSideCardPreview clientSideCardPreview, CardObjectCache cardObjectCache)
    {
        {
            sCardObjectCache = cardObjectCache;
            mGameState = gameState;
            // Without a preview, both ids become -1. That value is also compared against card ids
            // below to keep the preview card out of the piles.
            var previewInstanceId = clientSideCardPreview?.CardId ?? -1;
            var previewServerId = clientSideCardPreview?.ServerId ?? -1;
            var cardPreview = gameState.GetCardInstanceById(previewInstanceId);
            var serverPreview = gameState.GetServerById(previewServerId);
            // Single throws unless exactly one HQ, one RnD and one Archives server exist.
            var hqServerState = gameState.Servers.Single(s => s.ServerType == ServerType.HQ);
            var rndServerState = gameState.Servers.Single(s => s.ServerType == ServerType.RnD);
            var archivesServerState = gameState.Servers.Single(s => s.ServerType == ServerType.Archives);
            var remoteServerStates = gameState.Servers.Where(s => s.ServerType == ServerType.Remote).ToList();
            mGameLayout = new LayoutNodes.Game();

            foreach (var rigCI in gameState.Rig)
            {
                // Only top-level rig cards become groups. Their hosted cards are attached to the
                // group just added, skipping the preview card.
                if (rigCI.HostParent == null)
                {
                    mGameLayout.RunnerArea.Rig.Cards.Add(new LayoutNodes.CardGroup { Card = rigCI });
                    foreach (var hostedCI in rigCI.HostChildren)
                    {
                        if (hostedCI.InstanceId != previewInstanceId)
                        {
                            mGameLayout.RunnerArea.Rig.Cards.Last().AttachedCards.Add(hostedCI);
                        }
                    }
                }
            }

            // A program preview is appended as its own group at the end of the rig.
            if ((cardPreview != null) && (cardPreview.Info.Type == CardType.Program))
            {
                mGameLayout.RunnerArea.Rig.Cards.Add(new LayoutNodes.CardGroup { Card = cardPreview });
            }

            mGameLayout.CorpArea.HQ.Identity = new LayoutNodes.CardGroup { Card = gameState.CorpId };
            mGameLayout.RunnerArea.Identity = new LayoutNodes.CardGroup { Card = gameState.RunnerId };

            AddCardsAndChildrenAsGroups(hqServerState.Ice, mGameLayout.CorpArea.HQ.IceColumn.Cards);
            AddCardsAndChildrenAsGroups(rndServerState.Ice, mGameLayout.CorpArea.RnD.IceColumn.Cards);
            AddCardsAndChildrenAsGroups(archivesServerState.Ice, mGameLayout.CorpArea.Archives.IceColumn.Cards);

            AddCardsAndChildrenAsGroups(hqServerState.Installed, mGameLayout.CorpArea.HQ.Root.Cards);
            AddCardsAndChildrenAsGroups(rndServerState.Installed, mGameLayout.CorpArea.RnD.Root.Cards);
            AddCardsAndChildrenAsGroups(archivesServerState.Installed, mGameLayout.CorpArea.Archives.Root.Cards);

            foreach (var remoteServer in remoteServerStates)
            {
                // Remote servers are appended in state order, and that order is what
                // GetRemoteBreachArea's index refers to.
                mGameLayout.CorpArea.RemoteServers.Add(new LayoutNodes.RemoteServer());
                AddCardsAndChildrenAsGroups(remoteServer.Ice, mGameLayout.CorpArea.RemoteServers.Last().IceColumn.Cards);
                AddCardsAndChildrenAsGroups(remoteServer.Installed, mGameLayout.CorpArea.RemoteServers.Last().Root.Cards);
                // ServerId is read later by GetServerIdAtPosition, GetServerRect and the remote
                // preview lookup.
                mGameLayout.CorpArea.RemoteServers.Last().ServerId = remoteServer.ServerId;
            }

            foreach (var aci in gameState.ArchivesContents)
            {
                // Hide cards that are shown elsewhere: the preview, the accessed and the encountered card.
                if (aci.InstanceId != previewInstanceId && aci != gameState.AccessedCard && aci != gameState.EncounteredCard)
                {
                    mGameLayout.CorpArea.Archives.DiscardPile.DiscardPile.Add(new LayoutNodes.CardGroup { Card = aci });
                }
            }
            // Unlike the Archives pile, the heap only hides the preview card.
            // AddCardsAndChildrenAsGroups also attaches each card's hosted children.
            AddCardsAndChildrenAsGroups(gameState.Heap.Where(cci => cci.InstanceId != previewInstanceId).ToList(), mGameLayout.RunnerArea.Heap.DiscardPile);

            // Score pile cards get plain groups with no attached children.
            mGameLayout.RunnerArea.ScoreArea.Cards.AddRange(gameState.RunnerScorePile.Select(cci => new LayoutNodes.CardGroup { Card = cci }));
            mGameLayout.CorpArea.ScoreArea.Cards.AddRange(gameState.CorpScorePile.Select(cci => new LayoutNodes.CardGroup { Card = cci }));

            mGameLayout.CorpArea.HQ.ServerId = hqServerState.ServerId;
            mGameLayout.CorpArea.RnD.ServerId = rndServerState.ServerId;
            mGameLayout.CorpArea.Archives.ServerId = archivesServerState.ServerId;

            // Cards currently in the event/operation play zone go to the play area, in the
            // enumeration order of ClientCardMap's values.
            foreach (var playedCard in gameState.ClientCardMap.Values.Where(ci => ci.Zone == CardInstanceZoneType.EventOpPlayZone))
            {
                mGameLayout.PlayArea.PlayedCards.Add(new LayoutNodes.CardGroup { Card = playedCard });
            }

            // An encountered card is shown in the play area only when GetServerByCardInstance
            // finds no server for it.
            if ((gameState.EncounteredCard != null) && (gameState.GetServerByCardInstance(gameState.EncounteredCard) == null))
            {
                mGameLayout.PlayArea.NestedEncounters.Add(new LayoutNodes.CardGroup { Card = gameState.EncounteredCard });
            }

            // Accessed cards in HQ or RnD go to ExtraAccess, and an Archives card goes there only
            // when it is the current AccessedCard. The encountered card is always excluded.
            // Example: AllAccessedCards is A (in HQ) and B (in Archives). With AccessedCard = B,
            // both are added and B is left out of the Archives pile. With AccessedCard = A, only A
            // is added and B stays in the pile.
            foreach (var card in gameState.AllAccessedCards)
            {
                var accessed = (card.Zone == CardInstanceZoneType.RnD) || (card.Zone == CardInstanceZoneType.HQ);
                var cardInArchivesShownInCenter = ((card == gameState.AccessedCard) && (card.Zone == CardInstanceZoneType.Archives));
                if ((accessed || cardInArchivesShownInCenter) && (card != gameState.EncounteredCard))
                {
                    mGameLayout.ExtraAccess.Cards.Add(new LayoutNodes.CardGroup { Card = card });
                }
            }

            if (gameState.AccessedCard != null)
            {
                var accessed = (gameState.AccessedCard.Zone == CardInstanceZoneType.RnD) || (gameState.AccessedCard.Zone == CardInstanceZoneType.HQ) || (gameState.AccessedCard.Zone == CardInstanceZoneType.Archives);
                var encountered = gameState.AccessedCard == gameState.EncounteredCard;
                // The inAll check keeps a card that the loop above already handled from being
                // added twice.
                var inAll = gameState.AllAccessedCards?.Contains(gameState.AccessedCard) ?? false;

                if (accessed && !encountered && !inAll)
                {
                    mGameLayout.ExtraAccess.Cards.Add(new LayoutNodes.CardGroup { Card = gameState.AccessedCard });
                }
            }
            // A server preview assumes cardPreview exists and is an agenda, asset, upgrade or ICE.
            // ICE goes to the end of the server's ice column, and the other types go to the end of
            // its root cards.
            if (serverPreview != null)
            {
                var isInstallPreview = (cardPreview.Info.Type == CardType.Agenda) || (cardPreview.Info.Type == CardType.Asset) || (cardPreview.Info.Type == CardType.Upgrade);
                var isIcePreview = (cardPreview.Info.Type == CardType.ICE);
                Asserts.True(isIcePreview || isInstallPreview);
                List<LayoutNodes.CardGroup> previewContainer = null;
                if (serverPreview.ServerType == ServerType.Archives)
                {
                    previewContainer = isIcePreview ? mGameLayout.CorpArea.Archives.IceColumn.Cards : mGameLayout.CorpArea.Archives.Root.Cards;
                }
                if (serverPreview.ServerType == ServerType.RnD)
                {
                    previewContainer = isIcePreview ? mGameLayout.CorpArea.RnD.IceColumn.Cards : mGameLayout.CorpArea.RnD.Root.Cards;
                }
                if (serverPreview.ServerType == ServerType.HQ)
                {
                    previewContainer = isIcePreview ? mGameLayout.CorpArea.HQ.IceColumn.Cards : mGameLayout.CorpArea.HQ.Root.Cards;
                }
                if (serverPreview.ServerType == ServerType.Remote)
                {
                    // Finds the remote by the ServerId set earlier. Single throws if no remote, or
                    // more than one, has that id.
                    previewContainer = isIcePreview
                        ? mGameLayout.CorpArea.RemoteServers.Single(s => s.ServerId == previewServerId).IceColumn.Cards
                        : mGameLayout.CorpArea.RemoteServers.Single(s => s.ServerId == previewServerId).Root.Cards;
                }
                // previewContainer stays null, and Add throws, if the preview server is none of
                // the four types.
                previewContainer.Add(new LayoutNodes.CardGroup { Card = cardPreview });
            }
        }

        // Layout must run after the tree is complete, and positions are extracted only after
        // layout.
        mGameLayout.Layout(side);
        CardPositions = mGameLayout.ExtractPositions(side);
    }

    /// <summary>
    /// Checks HQ, Archives and RnD, then the remotes in list order, so the first match wins where
    /// rects overlap. Returns -1 when no server contains the point.
    /// </summary>
    public  int GetServerIdAtPosition(Vector2 pos)
    {
        if (mGameLayout.CorpArea.HQ.GetRect().Contains(pos))
        {
            return mGameLayout.CorpArea.HQ.ServerId;
        }

        if (mGameLayout.CorpArea.Archives.GetRect().Contains(pos))
        {
            return mGameLayout.CorpArea.Archives.ServerId;
        }

        if (mGameLayout.CorpArea.RnD.GetRect().Contains(pos))
        {
            return mGameLayout.CorpArea.RnD.ServerId;
        }

        foreach (var remote in mGameLayout.CorpArea.RemoteServers)
        {
            if (remote.GetRect().Contains(pos))
            {
                return remote.ServerId;
            }
        }
        return -1;
    }

    /// <summary>
    /// Matches by server id rather than by position, and throws if no server has that id.
    /// </summary>
    public  Rect GetServerRect(int serverId)
    {
        if (serverId == mGameLayout.CorpArea.HQ.ServerId)
        {
            return mGameLayout.CorpArea.HQ.GetRect();
        }
        if (serverId == mGameLayout.CorpArea.RnD.ServerId)
        {
            return mGameLayout.CorpArea.RnD.GetRect();
        }
        if (serverId == mGameLayout.CorpArea.Archives.ServerId)
        {
            return mGameLayout.CorpArea.Archives.GetRect();
        }

        foreach (var remote in mGameLayout.CorpArea.RemoteServers)
        {
            if (remote.ServerId == serverId)
            {
                return remote.GetRect();
            }
        }
        throw new Exception();
    }
    
    /// <summary>
    /// Gives each card one group and attaches its direct HostChildren only. Unlike the rig loop, it
    /// does not filter out the preview card.
    /// </summary>
    private static void AddCardsAndChildrenAsGroups(List<ClientCardInstance> cards, List<LayoutNodes.CardGroup> groups)
    {
        foreach (var card in cards)
        {
            groups.Add(new LayoutNodes.CardGroup { Card = card });
            foreach (var child in card.HostChildren)
            {
                groups.Last().AttachedCards.Add(child);
            }
        }
    }

    /// <summary>
    /// Draws wire boxes: yellow for servers and the new-remote placeholder, magenta for pile
    /// placeholders, red for the main areas, green for the whole layout. Gizmos calls only take
    /// effect during Unity's gizmo drawing callbacks.
    /// </summary>
    public  void ManualOnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        foreach (var server in mGameLayout.CorpArea.RemoteServers)
        {
            Gizmos.DrawWireCube(server.GetRect().center, server.GetRect().size);
        }

        Gizmos.DrawWireCube(mGameLayout.CorpArea.HQ.GetRect().center, mGameLayout.CorpArea.HQ.GetRect().size);
        Gizmos.DrawWireCube(mGameLayout.CorpArea.Archives.GetRect().center, mGameLayout.CorpArea.Archives.GetRect().size);
        Gizmos.DrawWireCube(mGameLayout.CorpArea.RnD.GetRect().center, mGameLayout.CorpArea.RnD.GetRect().size);
        Gizmos.DrawWireCube(mGameLayout.CorpArea.NewRemotePlaceholder.center, mGameLayout.CorpArea.NewRemotePlaceholder.size);

        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(mGameLayout.CorpArea.RnD.PlaceholderLocation.center, mGameLayout.CorpArea.RnD.PlaceholderLocation.size);
        Gizmos.DrawWireCube(mGameLayout.CorpArea.Archives.PlaceholderLocation.center, mGameLayout.CorpArea.Archives.PlaceholderLocation.size);
        Gizmos.DrawWireCube(mGameLayout.RunnerArea.StackPlaceholderLocation.center, mGameLayout.RunnerArea.StackPlaceholderLocation.size);
        Gizmos.DrawWireCube(mGameLayout.RunnerArea.HeapPlaceholderLocation.center, mGameLayout.RunnerArea.HeapPlaceholderLocation.size);

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(mGameLayout.RunnerArea.GetRect().center, mGameLayout.RunnerArea.GetRect().size);
        Gizmos.DrawWireCube(mGameLayout.CorpArea.GetRect().center, mGameLayout.CorpArea.GetRect().size);
        Gizmos.DrawWireCube(mGameLayout.PlayArea.GetRect().center, mGameLayout.PlayArea.GetRect().size);
        Gizmos.DrawWireCube(mGameLayout.ExtraAccess.GetRect().center, mGameLayout.ExtraAccess.GetRect().size);

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(mGameLayout.GetRect().center, mGameLayout.GetRect().size);
    }
}
