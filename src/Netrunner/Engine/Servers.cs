using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// A server on the Corp's board: its ice (index 0 is innermost) and the cards in its root.
    /// Two servers are equal when they have the same InstanceID, so a server of a copied session
    /// matches its original.
    /// </summary>
    public class Server
    {
        public int InstanceID;
        public List<CardInstance> Ice = new List<CardInstance>();
        public List<CardInstance> Root = new List<CardInstance>();
        protected GameSession mGameSession;

        public Server(GameSession gameSession, int instanceId)
        {
            mGameSession = gameSession;
            InstanceID = instanceId;
        }

        /// <summary>
        /// The live list of cards in the server proper: a central's zone, or a remote's root.
        /// </summary>
        public virtual List<CardInstance> GetCardsInServer()
        {
            return Root;
        }

        public virtual List<CardInstance> GetCardsInServerOrRoot()
        {
            return Root.ToList();
        }

        /// <summary>
        /// Installed non-ice cards of the server.
        /// </summary>
        public List<CardInstance> GetInstalledCards()
        {
            return Root.ToList();
        }

        public HashSet<CardInstance> GetAccessibleCards()
        {
            return new HashSet<CardInstance>(GetCardsInServerOrRoot());
        }

        /// <summary>
        /// The copy is registered before its card lists are converted, so cards that point back
        /// at this server resolve to the copy.
        /// </summary>
        public Server Convert(ConversionContext context)
        {
            Server converted = (Server)MemberwiseClone();
            context.AddServer(this, converted);
            converted.mGameSession = context.GameSession;
            converted.Ice = context.GetCardInstanceList(Ice);
            converted.Root = context.GetCardInstanceList(Root);
            PostConvert(converted, context);
            return converted;
        }

        protected virtual void PostConvert(Server converted, ConversionContext context) { }

        public override bool Equals(object obj)
        {
            return obj is Server other && other.InstanceID == InstanceID;
        }

        public override int GetHashCode()
        {
            return InstanceID;
        }
    }

    public class CentralServer : Server
    {
        public CentralServer(GameSession gameSession, int instanceId) : base(gameSession, instanceId)
        {
        }

        public override List<CardInstance> GetCardsInServerOrRoot()
        {
            return GetCardsInServer().Concat(Root).ToList();
        }
    }

    public class HQ : CentralServer
    {
        public List<CardInstance> Hand = new List<CardInstance>();

        public HQ(GameSession gameSession, int instanceId) : base(gameSession, instanceId)
        {
        }

        public override List<CardInstance> GetCardsInServer()
        {
            return Hand;
        }

        protected override void PostConvert(Server converted, ConversionContext context)
        {
            ((HQ)converted).Hand = context.GetCardInstanceList(Hand);
        }

        public override string ToString()
        {
            return "HQ";
        }
    }

    public class RnD : CentralServer
    {
        /// <summary>
        /// Index 0 is the top of R&amp;D.
        /// </summary>
        public List<CardInstance> Deck = new List<CardInstance>();

        public RnD(GameSession gameSession, int instanceId) : base(gameSession, instanceId)
        {
        }

        public override List<CardInstance> GetCardsInServer()
        {
            return Deck;
        }

        protected override void PostConvert(Server converted, ConversionContext context)
        {
            ((RnD)converted).Deck = context.GetCardInstanceList(Deck);
        }

        public override string ToString()
        {
            return "R&D";
        }
    }

    public class Archives : CentralServer
    {
        public List<CardInstance> Discard = new List<CardInstance>();

        public Archives(GameSession gameSession, int instanceId) : base(gameSession, instanceId)
        {
        }

        public override List<CardInstance> GetCardsInServer()
        {
            return Discard;
        }

        protected override void PostConvert(Server converted, ConversionContext context)
        {
            ((Archives)converted).Discard = context.GetCardInstanceList(Discard);
        }

        public override string ToString()
        {
            return "Archives";
        }
    }

    /// <summary>
    /// ToString gives no number; CardInstance.GetAnonymizedName numbers remotes by their order.
    /// </summary>
    public class RemoteServer : Server
    {
        public bool Destroyed;

        public RemoteServer(GameSession gameSession, int instanceId) : base(gameSession, instanceId)
        {
        }

        public override string ToString()
        {
            return "Remote";
        }
    }
}
