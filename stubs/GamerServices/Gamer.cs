// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices gamer types (Xbox LIVE's sign-in
// service), which MonoGame lacks. There is no sign-in service here: a player signs in as one
// local gamer, never to LIVE, named after the OS user.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return _signedInGamers; }
        }

        public string Gamertag { get; protected set; }

        public object Tag { get; set; }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// There is no LIVE here, so online sessions are never allowed.
        /// </summary>
        public bool AllowOnlineSessions
        {
            get { return false; }
        }
    }

    public class SignedInGamer : Gamer
    {
        private readonly PlayerIndex _playerIndex;
        private readonly GamerPrivileges _privileges = new GamerPrivileges();

        /// <summary>
        /// Never raised: nobody signs out here.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        private SignedInGamer(PlayerIndex playerIndex, string gamertag)
        {
            _playerIndex = playerIndex;
            Gamertag = gamertag;
        }

        public PlayerIndex PlayerIndex
        {
            get { return _playerIndex; }
        }

        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return _privileges; }
        }

        /// <summary>
        /// Signs in one local gamer for the player, named after the OS user; a player already
        /// signed in keeps the gamer.
        /// </summary>
        public static SignedInGamer SignIn(PlayerIndex playerIndex)
        {
            if (SignedInGamers[playerIndex] == null)
            {
                SignedInGamers.Add(new SignedInGamer(playerIndex, Environment.UserName));
            }
            return SignedInGamers[playerIndex];
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; set; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly List<SignedInGamer> _gamers = new List<SignedInGamer>();

        /// <summary>
        /// The gamer signed in for the player, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return _gamers.Find(g => g.PlayerIndex == index); }
        }

        internal void Add(SignedInGamer gamer)
        {
            _gamers.Add(gamer);
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return _gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Marks that gamer services are running; there is nothing for it to update here.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
