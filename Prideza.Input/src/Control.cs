namespace Prideza.Input
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;

    // <summary>
    // An unified input manager
    // </summary>
    public class Control : GameComponent, IControl
    {
        // The gamepad state
        private GamePadState _gamePadState;

        // The previous gamepad state
        private GamePadState _previousGamePadState;

        // The keyboard state
        private KeyboardState _keyboardState;

        // The previous keyboard state
        private KeyboardState _previousKeyboardState;

        // How long a button has been held per player
        private Dictionary<PlayerIndex, Dictionary<Buttons, int>> _buttonHeld;

        // The speeds a button has been held per player
        private Dictionary<PlayerIndex, Dictionary<Buttons, int>> _buttonSpeed;

        // How long a key has been held
        private Dictionary<Keys, int> _keyHeld;

        // The speeds a key has been held
        private Dictionary<Keys, int> _keySpeed;

        // The delegate for controller selection
        private EventHandler InternalStart;

        /// <summary>
        /// Occurs when up is pressed.
        /// </summary>
        public event EventHandler UpPressed;

        /// <summary>
        /// Occurs when up is released.
        /// </summary>
        public event EventHandler UpReleased;

        /// <summary>
        /// Occurs when down is pressed.
        /// </summary>
        public event EventHandler DownPressed;

        /// <summary>
        /// Occurs when down is released.
        /// </summary>
        public event EventHandler DownReleased;

        /// <summary>
        /// Occurs when right is pressed.
        /// </summary>
        public event EventHandler RightPressed;

        /// <summary>
        /// Occurs when right is released.
        /// </summary>
        public event EventHandler RightReleased;

        /// <summary>
        /// Occurs when left is pressed.
        /// </summary>
        public event EventHandler LeftPressed;

        /// <summary>
        /// Occurs when left is released.
        /// </summary>
        public event EventHandler LeftReleased;

        /// <summary>
        /// Occurs when confirm is pressed.
        /// </summary>
        public event EventHandler ConfirmPressed;

        /// <summary>
        /// Occurs when confirm is released.
        /// </summary>
        public event EventHandler ConfirmReleased;

        /// <summary>
        /// Occurs when cancel is pressed.
        /// </summary>
        public event EventHandler CancelPressed;

        /// <summary>
        /// Occurs when cancel is released.
        /// </summary>
        public event EventHandler CancelReleased;

        /// <summary>
        /// Occurs when pause is pressed.
        /// </summary>
        public event EventHandler PausePressed;

        /// <summary>
        /// Occurs when pause is released.
        /// </summary>
        public event EventHandler PauseReleased;

        /// <summary>
        /// Occurs when X is pressed.
        /// </summary>
        public event EventHandler XPressed;

        /// <summary>
        /// Occurs when X is released.
        /// </summary>
        public event EventHandler XReleased;

        /// <summary>
        /// Occurs when Y is pressed.
        /// </summary>
        public event EventHandler YPressed;

        /// <summary>
        /// Occurs when Y is released.
        /// </summary>
        public event EventHandler YReleased;

        /// <summary>
        /// Gets or sets the active player
        /// </summary>
        /// <value>The active player.</value>
        public static PlayerIndex? ActivePlayer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Prideza.Input.Control"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        public Control(Game game) 
            : base(game)
        {
            // Registering the component as the IControl service lets other components find it.
            // AddService throws if an IControl is already registered, so only one Control can
            // exist per game.
            game.Services.AddService(typeof(IControl), this);

            // ActivePlayer is static and shared by all instances. Each new Control clears it, so
            // the player has to be chosen again.
            ActivePlayer = null;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            _buttonHeld = new Dictionary<PlayerIndex, Dictionary<Buttons, int>>();

            _buttonSpeed = new Dictionary<PlayerIndex, Dictionary<Buttons, int>>();

            _keyHeld = new Dictionary<Keys, int>();

            _keySpeed = new Dictionary<Keys, int>();

            // ControllerSelected is attached here, and again each time the selection loop in
            // Update runs, so a later reset of ActivePlayer to null waits for a new press.
            InternalStart += ControllerSelected;

            base.Initialize();
        }

        /// <summary>
        /// Updates the game.
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        public override void Update(GameTime gameTime)
        {
            // While the Guide overlay is showing, input is not read at all, so nothing reaches the
            // game behind it. This check applies only when a GamerServicesComponent is registered.
            var gamerComponent = Game.Components.FirstOrDefault(gc => gc.GetType() == typeof(GamerServicesComponent));

            if (gamerComponent == null || !Guide.IsVisible)
            {
                _previousKeyboardState = _keyboardState;

                _keyboardState = Keyboard.GetState();

                if (ActivePlayer != null)
                {
                    _previousGamePadState = _gamePadState;

                    // The pad state is read only for the active player, so other pads are ignored
                    // once a player is chosen.
                    _gamePadState = Microsoft.Xna.Framework.Input.GamePad.GetState((PlayerIndex)ActivePlayer);

                    ProcessUnifiedButton(Buttons.DPadUp, Keys.Up, _gamePadState.ThumbSticks.Left.Y, _previousGamePadState.ThumbSticks.Left.Y, 0.5f, UpPressed, UpReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);

                    ProcessUnifiedButton(Buttons.DPadDown, Keys.Down, _gamePadState.ThumbSticks.Left.Y, _previousGamePadState.ThumbSticks.Left.Y, -0.5f, DownPressed, DownReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);
                    ProcessUnifiedButton(Buttons.DPadRight, Keys.Right, _gamePadState.ThumbSticks.Left.X, _previousGamePadState.ThumbSticks.Left.X, 0.5f, RightPressed, RightReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);
                    ProcessUnifiedButton(Buttons.DPadLeft, Keys.Left, _gamePadState.ThumbSticks.Left.X, _previousGamePadState.ThumbSticks.Left.X, -0.5f, LeftPressed, LeftReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);

                    // A tolerance of 0 turns the stick off for face buttons.
                    ProcessUnifiedButton(Buttons.A, Keys.Space, 0, 0, 0, ConfirmPressed, ConfirmReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);
                    ProcessUnifiedButton(Buttons.B, Keys.Escape, 0, 0, 0, CancelPressed, CancelReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);
                    ProcessUnifiedButton(Buttons.X, Keys.X, 0, 0, 0, XPressed, XReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);
                    ProcessUnifiedButton(Buttons.Y, Keys.Y, 0, 0, 0, YPressed, YReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);

                    ProcessUnifiedButton(Buttons.Start, Keys.Enter, 0, 0, 0, PausePressed, PauseReleased, gameTime.ElapsedGameTime, (PlayerIndex)ActivePlayer);
                }
                else
                {
                    PlayerIndex[] indices = { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };

                    // A selection made earlier left InternalStart null; it is armed again here.
                    InternalStart = ControllerSelected;

                    foreach (PlayerIndex index in indices)
                    {
                        // The previous pad state is not refreshed in this loop, so each pad is
                        // compared with whatever state was last stored.
                        _gamePadState = Microsoft.Xna.Framework.Input.GamePad.GetState(index);

                        // ActivePlayer is set for each pad in turn so that a press during this
                        // iteration claims that index. It goes back to null below if no press
                        // happened.
                        ActivePlayer = index;

                        // InternalStart stands in for a pressed handler. When it fires,
                        // ControllerSelected clears it, and the null check below treats that as
                        // selection.
                        ProcessUnifiedButton(Buttons.Start, Keys.Enter, 0, 0, 0, InternalStart, null, gameTime.ElapsedGameTime, index);
                        ProcessUnifiedButton(Buttons.A, Keys.Space, 0, 0, 0, InternalStart, null, gameTime.ElapsedGameTime, index);

                        if (InternalStart == null)
                        {
                            // The same press is passed on as Pause or Confirm, so the choosing
                            // press also acts in the game. Because held and speed were just reset,
                            // this second call fires through the held-time comparison rather than
                            // the edge check.
                            ProcessUnifiedButton(Buttons.Start, Keys.Enter, 0, 0, 0, PausePressed, PauseReleased, gameTime.ElapsedGameTime, index);
                            ProcessUnifiedButton(Buttons.A, Keys.Space, 0, 0, 0, ConfirmPressed, ConfirmReleased, gameTime.ElapsedGameTime, index);

                            // Breaking here keeps the chosen index in ActivePlayer. Pads after it
                            // are not checked in this frame.
                            break;
                        }

                        // Nothing was pressed on this pad, so the player stays unselected until a
                        // later frame.
                        ActivePlayer = null;
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Marks that a controller has been selected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event information.</param>
        protected void ControllerSelected(Object sender, EventArgs e)
        {
            // Clearing the delegate is the only signal the selection loop in Update reads.
            InternalStart = null;
        }

        /// <summary>
        /// This combines one pad button, one key and an optional stick axis into a single
        /// pressed/released pair. Held time and repeat delay are kept per pad button for each
        /// player, and per key for all players.
        /// </summary>
        protected void ProcessUnifiedButton(Buttons gamePad, Keys keyboard, float stickValue, float previousStickValue, float tolerance, EventHandler pressed, EventHandler released, TimeSpan time, PlayerIndex index)
        {
            if (!_buttonHeld.ContainsKey(index))
            {
                _buttonHeld.Add(index, new Dictionary<Buttons, int>());
            }

            if (!_buttonSpeed.ContainsKey(index))
            {
                _buttonSpeed.Add(index, new Dictionary<Buttons, int>());
            }

            // If there is not an entry for this particular button count it at 0;
            if (!_buttonHeld[index].ContainsKey(gamePad))
            {
                _buttonHeld[index].Add(gamePad, 0);
            }

            // If there is not an entry for this particular button there is no speed, so add it.
            if (!_buttonSpeed[index].ContainsKey(gamePad))
            {
                // 500 ms passes before the first repeat of a held input.
                _buttonSpeed[index].Add(gamePad, 500);
            }

            // If there is not an entry for this particular button count it at 0;
            if (!_keyHeld.ContainsKey(keyboard))
            {
                _keyHeld.Add(keyboard, 0);
            }

            // If there is not an entry for this particular button there is no speed, so add it.
            if (!_keySpeed.ContainsKey(keyboard))
            {
                _keySpeed.Add(keyboard, 500);
            }

            // Squaring the tolerance and scaling both stick values by it turns a signed threshold
            // into one test that works in either direction. For tolerance -0.5, tol is 0.25 and a
            // stick Y of -0.8 gives stick 0.4, which passes "stick > tol" just as +0.8 does for
            // tolerance 0.5. With tolerance 0, stick and tol are both 0, so the stick never
            // counts.
            float tol = tolerance * tolerance;
            float stick = stickValue * tolerance;
            float prevStick = previousStickValue * tolerance;

            // If the buttons was down either on the gamepad or the keyboard, incorporate the ElapsedGameTime in milliceconds into it's value
            if (_gamePadState.IsButtonDown(gamePad) || _keyboardState.IsKeyDown(keyboard) || stick > tol)
            {
                _buttonHeld[index][gamePad] += (int)time.TotalMilliseconds;
                _keyHeld[keyboard] += (int)time.TotalMilliseconds;
            }
            else
            {
                // Releasing every source restores the 500 ms first-repeat delay for the next
                // press.
                _buttonHeld[index][gamePad] = 0;
                _buttonSpeed[index][gamePad] = 500;

                _keyHeld[keyboard] = 0;
                _keySpeed[keyboard] = 500;
            }

            // Since the state is query at the very instant the update method is run, there are two 
            // states, up and down. To account for the use holding the button down, there is a "auto-fire",
            // that will fire the event if the button is down as well as being up AND the button has been 
            // pressed for more than the delay, aka held down.
            if ((_gamePadState.IsButtonDown(gamePad) && (_previousGamePadState.IsButtonUp(gamePad) || _buttonHeld[index][gamePad] > _buttonSpeed[index][gamePad])) ||
                (stick > tol && (prevStick < tol || _buttonHeld[index][gamePad] > _buttonSpeed[index][gamePad])) ||
                (_keyboardState.IsKeyDown(keyboard) && (_previousKeyboardState.IsKeyUp(keyboard) || _keyHeld[keyboard] > _keySpeed[keyboard])))
            {
                // Check if the event delegate is null or not
                if (pressed != null)
                {
                    // Account for the 'tick', and that the event fired
                    _buttonHeld[index][gamePad] = 0;
                    // Halving the delay on each repeat makes a held button fire faster and faster:
                    // 500, 250, 125, 62 ms and so on. Integer division reaches 0 after about nine
                    // repeats, and from then on the button fires on any frame where held time is
                    // above 0.
                    _buttonSpeed[index][gamePad] = _buttonSpeed[index][gamePad] / 2;

                    _keyHeld[keyboard] = 0;
                    // The key and pad counters are reset and halved together, so a repeat from
                    // either source speeds up both.
                    _keySpeed[keyboard] = _keySpeed[keyboard] / 2;

                    // Fire the event
                    pressed(this, EventArgs.Empty);
                }
            }

            // Check the button with the same conditions, just reversed
            if (_gamePadState.IsButtonUp(gamePad) && _previousGamePadState.IsButtonDown(gamePad) ||
                (prevStick > tol && stick < tol) ||
                ((_keyboardState.IsKeyUp(keyboard)) && (_previousKeyboardState.IsKeyDown(keyboard))))
            {
                if (released != null)
                {
                    // Release events do not repeat and are not throttled.
                    released(this, EventArgs.Empty);
                }
            }
        }
    }
}
