using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Prideza.Network
{
    /// <summary>
    /// The one network session of the game: opens and leaves it, keeps it updated every frame, and
    /// turns messages into packets and packets into DataReceived.
    /// </summary>
    public static class SessionManager
    {
        private static NetworkSession _session;
        private static SessionComponent _component;
        private static byte[] _buffer = new byte[4096];

        public static event EventHandler SessionJoined;

        /// <summary>
        /// One event per packet, in the order they arrived.
        /// </summary>
        public static event EventHandler<SessionDataReceivedEventArgs> DataReceived;

        public static NetworkSession Session
        {
            get { return _session; }
        }

        public static bool Active
        {
            get { return _session != null; }
        }

        public static void StartHost(Game game, NetworkSessionType type, int maxGamers, int privateSlots)
        {
            Open(game, NetworkSession.Create(type, 1, maxGamers, privateSlots));
        }

        /// <summary>
        /// Joins the first session found, or throws SessionNotFoundException.
        /// </summary>
        public static void StartGuest(Game game, NetworkSessionType type)
        {
            var available = NetworkSession.Find(type, 1);
            if (available.Count == 0)
            {
                throw new SessionNotFoundException();
            }
            Open(game, NetworkSession.Join(available[0]));
        }

        public static void AcceptInvitation(Game game)
        {
            Open(game, NetworkSession.JoinInvited(1));
        }

        public static void EndSession()
        {
            if (_component != null)
            {
                _component.Game.Components.Remove(_component);
                _component = null;
            }
            if (_session != null)
            {
                _session.Dispose();
                _session = null;
            }
        }

        public static void NotifyHost(Message message)
        {
            NotifyPlayer(message, _session.Host);
        }

        public static void NotifyPlayer(Message message, NetworkGamer gamer)
        {
            _session.LocalGamers[0].SendData(message.PrepareForTransport(), SendDataOptions.Reliable, gamer);
        }

        public static void BroadcastMessage(Message message)
        {
            _session.LocalGamers[0].SendData(message.PrepareForTransport(), SendDataOptions.Reliable);
        }

        private static void Open(Game game, NetworkSession session)
        {
            EndSession();
            _session = session;
            _component = new SessionComponent(game, session);
            game.Components.Add(_component);
            if (SessionJoined != null)
            {
                SessionJoined(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the session every frame and raises what reached its local gamers.
        /// </summary>
        private class SessionComponent : GameComponent
        {
            private NetworkSession _updated;

            public SessionComponent(Game game, NetworkSession session)
                : base(game)
            {
                _updated = session;
            }

            public override void Update(GameTime gameTime)
            {
                // A handler earlier in this frame may have ended the session.
                if (_session != _updated)
                {
                    return;
                }
                _updated.Update();
                foreach (LocalNetworkGamer gamer in _updated.LocalGamers)
                {
                    // A handler may leave the session; what is left of its packets goes with it.
                    while (_session == _updated && gamer.IsDataAvailable)
                    {
                        NetworkGamer sender;
                        int length = gamer.ReceiveData(_buffer, out sender);
                        byte[] rawData = new byte[length];
                        Array.Copy(_buffer, rawData, length);
                        if (DataReceived != null)
                        {
                            DataReceived(sender, new SessionDataReceivedEventArgs(rawData));
                        }
                    }
                }
                base.Update(gameTime);
            }
        }
    }

    public class SessionDataReceivedEventArgs : EventArgs
    {
        private byte[] _rawData;

        public SessionDataReceivedEventArgs(byte[] rawData)
        {
            _rawData = rawData;
        }

        public byte[] RawData
        {
            get { return _rawData; }
        }
    }

    /// <summary>
    /// No session was found to join.
    /// </summary>
    public class SessionNotFoundException : Exception
    {
    }
}
