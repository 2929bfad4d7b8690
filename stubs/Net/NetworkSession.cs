// Stand-in for XNA's Microsoft.Xna.Framework.Net (Xbox LIVE and System Link networking), which
// MonoGame lacks. There is no LAN or LIVE here: a session is found and joined among the
// NetworkSession objects of the same process, one object for each machine in the session. Gamers,
// readiness, game state and packets really travel between them, in order, and reach each machine
// on its own Update(). There is no Guide either: an invitation is only accepted from a test's own
// call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        SystemLink, PlayerMatch
    }

    public enum NetworkSessionState
    {
        Lobby, Playing
    }

    public enum SendDataOptions
    {
        Reliable
    }

    public class NetworkSession : IDisposable
    {
        // The sessions of this process that can still be found, one per host.
        private static readonly List<Link> _hosted = new List<Link>();
        // The session of the invitation the local gamer accepted last.
        private static Link _invited;

        private readonly Link _link;
        private readonly List<NetworkGamer> _gamers = new List<NetworkGamer>();
        private readonly Queue<Action> _pending = new Queue<Action>();
        private NetworkSessionState _sessionState;
        private bool _disposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>
        /// Raised when the local gamer accepts an invitation, which only AcceptInvitation does here.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        private NetworkSession(Link link)
        {
            _link = link;
            _sessionState = link.Host == null ? NetworkSessionState.Lobby : link.Host._sessionState;
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots)
        {
            Link link = new Link(sessionType, maxGamers, privateGamerSlots);
            NetworkSession session = new NetworkSession(link);
            lock (link)
            {
                link.Host = session;
                session.Enter(maxLocalGamers);
            }
            lock (_hosted)
            {
                _hosted.Add(link);
            }
            return session;
        }

        /// <summary>
        /// The sessions of this type still in their lobby with a public slot for each local gamer.
        /// </summary>
        public static ReadOnlyCollection<AvailableNetworkSession> Find(NetworkSessionType sessionType, int maxLocalGamers)
        {
            lock (_hosted)
            {
                return _hosted.Where(l => l.SessionType == sessionType && l.CanJoin(maxLocalGamers))
                    .Select(l => new AvailableNetworkSession(l)).ToList().AsReadOnly();
            }
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            Link link = availableSession.Link;
            NetworkSession session = new NetworkSession(link);
            lock (link)
            {
                // The gamers already there come first, each with its GamerJoined.
                foreach (LocalNetworkGamer present in link.Machines.SelectMany(m => m.LocalGamers))
                {
                    NetworkGamer copy = new NetworkGamer(session, present.Id, present.Gamertag, present.IsReady);
                    session._gamers.Add(copy);
                    session.Post(() => session.RaiseGamerJoined(copy));
                }
                session.Enter(1);
            }
            return session;
        }

        /// <summary>
        /// Takes the place of the Guide, where the local gamer accepts an invitation to a session of
        /// this process. Only a test's own call uses it.
        /// </summary>
        internal static void AcceptInvitation(NetworkSession session)
        {
            _invited = session._link;
            if (InviteAccepted != null)
            {
                InviteAccepted(null, new InviteAcceptedEventArgs());
            }
        }

        /// <summary>
        /// Joins the session of the invitation accepted last as Join does, while it is still in its
        /// lobby with a public slot for each local gamer.
        /// </summary>
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            lock (_hosted)
            {
                if (_invited == null || !_hosted.Contains(_invited) || !_invited.CanJoin(maxLocalGamers))
                {
                    throw new InvalidOperationException("There is no invitation to join.");
                }
            }
            return Join(new AvailableNetworkSession(_invited));
        }

        // Seats the signed-in gamers of this machine and tells every machine of them.
        private void Enter(int maxLocalGamers)
        {
            List<SignedInGamer> signedIn = Gamer.SignedInGamers.Take(maxLocalGamers).ToList();
            if (signedIn.Count == 0)
            {
                throw new InvalidOperationException("No gamer is signed in.");
            }
            _link.Machines.Add(this);
            foreach (SignedInGamer signedInGamer in signedIn)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(this, _link.NextId++, signedInGamer.Gamertag);
                _gamers.Add(local);
                Post(() => RaiseGamerJoined(local));
                foreach (NetworkSession other in _link.Machines.Where(m => m != this))
                {
                    NetworkSession machine = other;
                    machine.Post(() =>
                    {
                        NetworkGamer copy = new NetworkGamer(machine, local.Id, local.Gamertag, false);
                        lock (_link)
                        {
                            machine._gamers.Add(copy);
                        }
                        machine.RaiseGamerJoined(copy);
                    });
                }
            }
        }

        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get { lock (_link) { return _gamers.ToList().AsReadOnly(); } }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { lock (_link) { return _gamers.OfType<LocalNetworkGamer>().ToList().AsReadOnly(); } }
        }

        public ReadOnlyCollection<NetworkGamer> RemoteGamers
        {
            get { lock (_link) { return _gamers.Where(g => !g.IsLocal).ToList().AsReadOnly(); } }
        }

        public NetworkGamer Host
        {
            get { return FindGamerById(_link.HostId); }
        }

        public bool IsHost
        {
            get { return _link.Host == this; }
        }

        public bool IsEveryoneReady
        {
            get { return AllGamers.All(g => g.IsReady); }
        }

        public NetworkSessionState SessionState
        {
            get { return _sessionState; }
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            lock (_link)
            {
                return _gamers.Find(g => g.Id == gamerId);
            }
        }

        public void ResetReady()
        {
            ToEveryMachine(machine =>
            {
                foreach (NetworkGamer gamer in machine.AllGamers)
                {
                    gamer.SetReady(false);
                }
            });
        }

        public void StartGame()
        {
            ToEveryMachine(machine =>
            {
                machine._sessionState = NetworkSessionState.Playing;
                if (machine.GameStarted != null)
                {
                    machine.GameStarted(machine, new GameStartedEventArgs());
                }
            });
        }

        public void EndGame()
        {
            ToEveryMachine(machine =>
            {
                machine._sessionState = NetworkSessionState.Lobby;
                if (machine.GameEnded != null)
                {
                    machine.GameEnded(machine, new GameEndedEventArgs());
                }
            });
        }

        /// <summary>
        /// Raises, in order, what has reached this machine since the last Update.
        /// </summary>
        public void Update()
        {
            List<Action> arrived;
            lock (_link)
            {
                arrived = _pending.ToList();
                _pending.Clear();
            }
            foreach (Action action in arrived)
            {
                action();
            }
        }

        /// <summary>
        /// Leaves the session. When the host leaves, the session ends on every machine; otherwise
        /// the others see this machine's gamers leave.
        /// </summary>
        public void Dispose()
        {
            lock (_link)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _link.Machines.Remove(this);
                foreach (LocalNetworkGamer local in LocalGamers)
                {
                    local.HasLeftSession = true;
                    foreach (NetworkSession other in _link.Machines)
                    {
                        NetworkSession machine = other;
                        machine.Post(() =>
                        {
                            NetworkGamer copy = machine.FindGamerById(local.Id);
                            if (copy != null)
                            {
                                copy.HasLeftSession = true;
                                lock (_link)
                                {
                                    machine._gamers.Remove(copy);
                                }
                                if (machine.GamerLeft != null)
                                {
                                    machine.GamerLeft(machine, new GamerLeftEventArgs(copy));
                                }
                            }
                        });
                    }
                }
                if (IsHost)
                {
                    foreach (NetworkSession other in _link.Machines)
                    {
                        NetworkSession machine = other;
                        machine.Post(() =>
                        {
                            if (machine.SessionEnded != null)
                            {
                                machine.SessionEnded(machine, new NetworkSessionEndedEventArgs());
                            }
                        });
                    }
                }
            }
            if (IsHost)
            {
                lock (_hosted)
                {
                    _hosted.Remove(_link);
                }
            }
        }

        internal void Post(Action action)
        {
            lock (_link)
            {
                _pending.Enqueue(action);
            }
        }

        internal void ToEveryMachine(Action<NetworkSession> action)
        {
            lock (_link)
            {
                foreach (NetworkSession other in _link.Machines)
                {
                    NetworkSession machine = other;
                    machine.Post(() => action(machine));
                }
            }
        }

        // The machine whose gamer has this id, or null once it has left.
        internal NetworkSession MachineOf(byte gamerId)
        {
            lock (_link)
            {
                return _link.Machines.FirstOrDefault(m => m._gamers.Any(g => g.IsLocal && g.Id == gamerId));
            }
        }

        private void RaiseGamerJoined(NetworkGamer gamer)
        {
            if (GamerJoined != null)
            {
                GamerJoined(this, new GamerJoinedEventArgs(gamer));
            }
        }

        /// <summary>
        /// What the machines of one session share: the "network" between them.
        /// </summary>
        internal class Link
        {
            public readonly NetworkSessionType SessionType;
            public readonly int MaxGamers;
            public readonly int PrivateGamerSlots;
            public readonly List<NetworkSession> Machines = new List<NetworkSession>();
            public NetworkSession Host;
            public byte NextId;

            public Link(NetworkSessionType sessionType, int maxGamers, int privateGamerSlots)
            {
                SessionType = sessionType;
                MaxGamers = maxGamers;
                PrivateGamerSlots = privateGamerSlots;
            }

            public byte HostId
            {
                get { return Host._gamers[0].Id; }
            }

            public int OpenPublicSlots
            {
                get { lock (this) { return MaxGamers - PrivateGamerSlots - Machines.Sum(m => m._gamers.Count(g => g.IsLocal)); } }
            }

            // Still in its lobby, with a public slot for each of these gamers.
            public bool CanJoin(int localGamers)
            {
                return OpenPublicSlots >= localGamers && Host._sessionState == NetworkSessionState.Lobby;
            }
        }
    }

    public class AvailableNetworkSession
    {
        internal readonly NetworkSession.Link Link;

        internal AvailableNetworkSession(NetworkSession.Link link)
        {
            Link = link;
        }
    }
}
