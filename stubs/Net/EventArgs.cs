// Stand-in for XNA's Microsoft.Xna.Framework.Net event arguments (see NetworkSession.cs).
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class GamerJoinedEventArgs : EventArgs
    {
        private readonly NetworkGamer _gamer;

        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            _gamer = gamer;
        }

        public NetworkGamer Gamer
        {
            get { return _gamer; }
        }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        private readonly NetworkGamer _gamer;

        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            _gamer = gamer;
        }

        public NetworkGamer Gamer
        {
            get { return _gamer; }
        }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries no EndReason, unlike XNA's.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries no Gamer or IsCurrentSession, unlike XNA's.
    /// </summary>
    public class InviteAcceptedEventArgs : EventArgs
    {
    }
}
