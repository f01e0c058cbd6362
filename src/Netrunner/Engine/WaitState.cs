namespace Netrunner.Engine
{
    /// <summary>
    /// Why the engine stopped and which player it is waiting for.
    /// </summary>
    public class WaitState
    {
        public WaitReason Reason;
        public PlayerSide Player;

        public WaitState(WaitReason reason, PlayerSide player)
        {
            Reason = reason;
            Player = player;
        }

        public override string ToString()
        {
            return $"{Reason} ({Player})";
        }
    }
}
