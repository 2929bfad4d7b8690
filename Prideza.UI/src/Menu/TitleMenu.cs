/*
 * Runs the title screen: until pause is pressed it draws only the title and a "Press Start" prompt
 * and ignores confirm and up/down; after that it draws and navigates the menu and starts profile
 * sign-in. Each menu action hides this menu with TurnOff, adds another game component and
 * subscribes to that component's exit event. ReturnToMenu then removes the sender and calls
 * TurnOn. _started gates drawing and input, while _localProfile comes from Profile.ProfileCreated
 * or a fallback in Update, is cleared on the active player's sign-out and is used for local
 * matches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Prideza.Network;
using Prideza.Input;
using Prideza.Engine.Match;
using Prideza.UI.Music;

namespace Prideza.UI.Menu
{
    /// <summary>
    /// Title Menu with appropriate start screen
    /// </summary>
    public class TitleMenu : BasicMenu
    {
        #region Fields
        /// <summary>
        /// Null until sign-in reports a profile, after the active player signs out, or until
        /// GoToGame creates one.
        /// </summary>
        private Profile _localProfile;
        private TextPop _pressStart;
        /// <summary>
        /// Set by the first pause press and never cleared here; false means the start screen is
        /// showing.
        /// </summary>
        private bool _started;
        #endregion

        #region Constructor
        public TitleMenu(Game game)
            : base(game, game.Content.Load<Texture2D>("LogoType"))
        {
            // Each construction adds a separate MusicManager to the game's components.
            MusicManager music = new MusicManager(game);
            game.Components.Add(music);
        }
        #endregion

        #region High Level Functions
        public override void Initialize()
        {
            _pressStart = new TextPop("Press Start", Color.White);
            _pressStart.Location = new Vector2(CommonGraphics.Render.Width / 2,
                CommonGraphics.Render.Height / 2);
            _pressStart.Scale = 0.5f;

            // Each menu row is 3% of the render height, e.g. 1080 * 3 / 100 = 32 pixels.
            _itemHeight = CommonGraphics.Render.Height * 3 / 100;
            AddItem("Create Game", CreateGame);
            // Join Game and the invite handler are added only outside trial mode, when there is an
            // active player who is signed in; otherwise Options follows Create Game directly.
            if (!Guide.IsTrialMode)
            {
                if (Control.ActivePlayer != null &&
                    Gamer.SignedInGamers[Control.ActivePlayer.Value] != null)
                {
                    AddItem("Join Game", JoinGame);
                    NetworkSession.InviteAccepted += InviteAccepted;
                }
            }
            AddItem("Options", Options);
            AddItem("How to Play", HowToPlay);
            // The label starts out matching the flag, and ToggleHintMode finds this item again by
            // its "Hint Mode" prefix, so that prefix must stay.
            string hintLabel = CommonGraphics.HintMode ? "Hint Mode: On" : "Hint Mode: Off";
            AddItem(hintLabel, ToggleHintMode);
            AddItem("Credits", ShowCredit);
            AddItem("Quit", QuitGame);

            // See if anyone signed out
            SignedInGamer.SignedOut += SignOut;

            CardBackground.SetState(base.Game, true);

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // See if we haven't yet gotten a profile to use
            IGameComponent gameServices = Enumerable.FirstOrDefault(Game.Components,
                gc => gc.GetType() == typeof(GamerServicesComponent));
            // Fallback once started: if a GamerServicesComponent, matched by exact type, is
            // registered, the Guide is closed and no profile has arrived, a Profile built with
            // null is recorded. Because this sets _localProfile, it fires only once until a
            // sign-out clears it.
            if (_started && gameServices != null && !Guide.IsVisible && _localProfile == null)
            {
                ProfileCreated(new Profile(null), EventArgs.Empty);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Before the start press only the title and prompt are drawn; after it, the base menu
            // draw takes over.
            if (_started)
            {
                base.Draw(gameTime);
            }
            else
            {
                DrawStart(gameTime);
            }
        }
        private void DrawStart(GameTime gameTime)
        {
            _spriteBatch.Begin();

            // The title image takes precedence over the text title; if neither exists, only the
            // prompt is drawn.
            if (_titleImage != null)
            {
                _titleImage.Draw(_spriteBatch);
            }
            else if (_titlePop != null)
            {
                _titlePop.Draw(_spriteBatch, CommonGraphics.TitleFont);
            }

            _pressStart.Draw(_spriteBatch, CommonGraphics.TitleFont);

            _spriteBatch.End();
        }
        #endregion

        #region Menu Actions
        protected void CreateGame()
        {
            // First, let's just silence the menu
            TurnOff();

            if (Guide.IsTrialMode)
            {
                GoToGame();
                return;
            }

            // First, get its parameters set
            GameParameters gameParameters = new GameParameters(Game);
            gameParameters.ParametersSet += ParametersSet;
            // Both outcomes remove the parameters component: Canceled does so through
            // ReturnToMenu, and ParametersSet does it itself.
            gameParameters.Canceled += ReturnToMenu;

            Game.Components.Add(gameParameters);
        }
        protected void ParametersSet(Object sender, EventArgs e)
        {
            GameComponent gameParameters = (GameComponent)sender;
            // Remove gameParameters
            Game.Components.Remove(gameParameters);

            // Determine if the network is available
            bool networkAvailable = false;
            // Live access is read from the signed-in gamer matching the active player; with no
            // active player no index matches, and the game stays local.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == Control.ActivePlayer)
                {
                    networkAvailable = gamer.IsSignedInToLive;
                }
            }

            // And if it is, we need to go to the online network
            // instead of playing it locally
            if (networkAvailable && Parameters.Seats > 1)
            {
                // Online play needs both Live and more than one seat, e.g. Seats 1 while on Live
                // still plays locally; here the player hosts the lobby.
                GoToLobby(true);
                return;
            }

            GoToGame();
        }
        protected void GoToGame()
        {
            // We have the parameters; time to create the playfield
            Playfield playfield = new Playfield(Game);
            // The playfield is added before the match is attached, and GameOver removes it again
            // through ReturnToMenu.
            Game.Components.Add(playfield);

            // Without a profile from sign-in, one built with null is created and kept for later
            // matches.
            if (_localProfile == null)
            {
                _localProfile = new Profile(null);
            }

            LocalMatch localMatch = new LocalMatch(_localProfile);
            playfield.AttachMatch(localMatch);
            playfield.GameOver += ReturnToMenu;

            // We'll just set the match going here
            localMatch.StartMatch();
        }
        protected void GoToLobby(Boolean asHost)
        {
            // Hides the menu here as well, because JoinGame reaches this point without passing
            // through CreateGame.
            TurnOff();

            // Allow everyone to view the lobby
            GameLobby lobby = new GameLobby(Game, asHost);
            lobby.LeaveLobby += ReturnToMenu;

            Game.Components.Add(lobby);
        }
        protected void JoinGame()
        {
            GoToLobby(false);
        }

        /// <summary>
        /// Detaches input before hiding, so this menu stops reacting to control events while
        /// another component is active; TurnOn reverses the order.
        /// </summary>
        protected void TurnOff()
        {
            // We don't want to touch the old object anymore
            DetachFromControl();

            // Hide ourselves away!
            Enabled = false;
            Visible = false;
        }
        protected void TurnOn()
        {
            Enabled = true;
            Visible = true;

            AttachToControl();
        }
        /// <summary>
        /// Every screen's exit event ends here. The sender must be a GameComponent or the cast
        /// throws, and it is removed before the menu takes control again.
        /// </summary>
        protected void ReturnToMenu(Object sender, EventArgs e)
        {
            CardBackground.SetState(Game, true);

            // Remove the source object
            GameComponent gc = (GameComponent)sender;
            Game.Components.Remove(gc);

            // Now, take control again
            TurnOn();
        }
        protected void Options()
        {
            TurnOff();

            OptionMenu option = new OptionMenu(Game);
            option.ExitMenu += ReturnToMenu;

            Game.Components.Add(option);
        }
        protected void HowToPlay()
        {
            TurnOff();

            Manual manual = new Manual(Game);
            manual.CloseManual += ReturnToMenu;

            Game.Components.Add(manual);
        }
        protected void ToggleHintMode()
        {
            // Flips the global flag and rewrites the label so the item shows the new state.
            MenuItem hintItem = _items.First(i => i.Label.StartsWith("Hint Mode"));
            CommonGraphics.HintMode = !CommonGraphics.HintMode;
            if (hintItem != null)
            {
                hintItem.Label = CommonGraphics.HintMode ? "Hint Mode: On" : "Hint Mode: Off";
            }
        }
        protected void ShowCredit()
        {
            // Just display credit
            TurnOff();

            CreditDisplay credit = new CreditDisplay(Game);
            credit.ExitMenu += ReturnToMenu;

            Game.Components.Add(credit);
        }
        protected void QuitGame()
        {
            // We don't want to touch the old object anymore
            TurnOff();
            DetachFromControl();

            // Remove self
            Game.Components.Remove(this);

            // In trial mode, a TrialBump component is added in place of exiting, after this menu
            // has removed itself.
            if (Guide.IsTrialMode)
            {
                // Show a fun Goodbye
                TrialBump tb = new TrialBump(Game);
                Game.Components.Add(tb);
            }
            else
            {
                Game.Exit();
            }
        }
        #endregion

        #region Control Signals
        protected override void AttachToControl()
        {
            // Add from list
            base.AttachToControl();

            // Allow us to be paused on
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            // Removing before adding keeps a single subscription when the menu is attached
            // repeatedly, e.g. after each ReturnToMenu. The IControl service must be registered,
            // or the null cast result makes this line throw.
            control.PausePressed -= control_PausePressed;
            control.PausePressed += control_PausePressed;
        }
        protected override void DetachFromControl()
        {
            // Remove from list
            base.DetachFromControl();

            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            control.PausePressed -= control_PausePressed;
        }
        protected void control_PausePressed(Object sender, EventArgs e)
        {
            // Play a fun sound
            if (!_started)
            {            
                // The blip plays only on the first press; later presses still subscribe again and
                // re-run sign-in.
                CommonSounds.Play("Blip");
            }

            _started = true;

            // Let's get us in Gametime. The handler is removed first, so repeated presses leave
            // exactly one subscription.
            Profile.ProfileCreated -= ProfileCreated;
            Profile.ProfileCreated += ProfileCreated;
            Profile.SignIn();
        }
        /// <summary>
        /// Records the sender as the local profile, so the sender must be a Profile, as the Update
        /// fallback passes.
        /// </summary>
        protected void ProfileCreated(Object sender, EventArgs e)
        {
            // See if we've gotten a profile yet
            _localProfile = (Profile)sender;
        }
        /// <summary>
        /// Only the active player's sign-out clears the profile; Update can then supply a
        /// replacement while started.
        /// </summary>
        protected void SignOut(Object sender, SignedOutEventArgs e)
        {
            // See if we just logged out the right person
            if (e.Gamer.PlayerIndex == Control.ActivePlayer)
            {
                _localProfile = null;
            }
        }

        /// <summary>
        /// An accepted invitation skips the menu: the session state after accepting decides whether
        /// a lobby or a playfield with a remote match is added.
        /// </summary>
        protected void InviteAccepted(Object sender, InviteAcceptedEventArgs e)
        {
            SessionManager.AcceptInvitation(Game);
            TurnOff();
            if (SessionManager.Session.SessionState == NetworkSessionState.Lobby)
            {
                // Then we're in the lobby
                GameLobby lobby = new GameLobby(Game);
                lobby.LeaveLobby += ReturnToMenu;
                
                Game.Components.Add(lobby);
                return;
            }
            // Otherwise, we're in the game auto-magically!
            else if (SessionManager.Session.SessionState == NetworkSessionState.Playing)
            {
                Playfield playfield = new Playfield(Game);
                Game.Components.Add(playfield);

                RemoteMatch match = new RemoteMatch(SessionManager.Session);
                playfield.AttachMatch(match);
                // After a remote game ends, the player goes back to a lobby rather than to this
                // menu.
                playfield.GameOver += ReturnToLobby;
            }
        }
        /// <summary>
        /// Replaces the finished playfield with a new lobby whose exit leads back to the menu.
        /// </summary>
        protected void ReturnToLobby(Object sender, EventArgs e)
        {
            // Remove playfield
            GameComponent gc = (GameComponent)sender;
            Game.Components.Remove(gc);

            // Add lobby
            GameLobby lobby = new GameLobby(Game);
            lobby.LeaveLobby += ReturnToMenu;

            Game.Components.Add(lobby);
        }

        /// <summary>
        /// Confirm, up and down are ignored until the start press, so the start screen responds
        /// only to pause.
        /// </summary>
        protected override void control_ConfirmPressed(Object sender, EventArgs e)
        {
            if (_started)
            {
                base.control_ConfirmPressed(sender, e);
            }
        }
        protected override void control_UpPressed(Object sender, EventArgs e)
        {
            if (_started)
            {
                base.control_UpPressed(sender, e);
            }
        }
        protected override void control_DownPressed(Object sender, EventArgs e)
        {
            if (_started)
            {
                base.control_DownPressed(sender, e);
            }
        }
        #endregion
    }
}
