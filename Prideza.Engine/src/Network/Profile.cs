using System;
using Microsoft.Xna.Framework.GamerServices;
using Prideza.Input;

namespace Prideza.Network
{
    /// <summary>
    /// A player as the game knows them: a signed-in or network gamer, or nobody in particular.
    /// </summary>
    public class Profile
    {
        private Gamer _gamer;

        /// <summary>
        /// Raised by SignIn with the new Profile as the sender.
        /// </summary>
        public static event EventHandler ProfileCreated;

        /// <summary>
        /// The gamer is a NetworkGamer, a SignedInGamer, or null for a player without one.
        /// </summary>
        public Profile(Gamer gamer)
        {
            _gamer = gamer;
        }

        public Gamer NetworkProfile
        {
            get { return _gamer; }
        }

        public string ScreenName
        {
            get { return _gamer != null && !String.IsNullOrEmpty(_gamer.Gamertag) ? _gamer.Gamertag : "Player"; }
        }

        /// <summary>
        /// Signs the active player in, if nobody is signed in for them yet, and raises
        /// ProfileCreated with their gamer.
        /// </summary>
        public static void SignIn()
        {
            if (Control.ActivePlayer == null)
            {
                return;
            }
            Profile profile = new Profile(SignedInGamer.SignIn(Control.ActivePlayer.Value));
            if (ProfileCreated != null)
            {
                ProfileCreated(profile, EventArgs.Empty);
            }
        }
    }
}
