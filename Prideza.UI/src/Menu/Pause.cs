/*
 * The in-game pause menu, drawn over a darkened copy of the screen. Initialize builds the item
 * list; trial mode leaves out the deck and playmat choices. Each sub-menu choice releases input,
 * hides this menu and adds a new dialog component to the game. When that dialog closes,
 * DialogClosed removes it, shows this menu again and takes input back. Resume and the pause button
 * both raise UnPause. Leave Game removes this menu, the bid-suit dialog and the score box, then
 * ends the game through the playfield's GameOver event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Prideza.UI.Menu
{
    /// <summary>
    /// Represents the In-Game menu.
    /// </summary>
    public class Pause : BasicMenu
    {
		/// <summary>
		/// Set in Initialize to a rectangle inset by a tenth of the render target on each side; for
		/// a 1920 x 1080 target that is (192, 108, 1536, 864).
		/// </summary>
		private Rectangle _size;

		#region EventHandler
		public event EventHandler UnPause;
        #endregion

        #region Constructor
		public Pause(Game game) : base(game, game.Content.Load<Texture2D>(@"Headers\Pause")) { }

        public override void Initialize()
        {
			_size = new Rectangle(CommonGraphics.Render.Width / 10, CommonGraphics.Render.Height / 10, CommonGraphics.Render.Width * 4 / 5, CommonGraphics.Render.Height * 4 / 5);

			// Gives this menu a higher draw order than components with lower values, so it is
			// drawn after them.
			DrawOrder = 100;
			// Each item is 3% of the render height; for a 1080-pixel target, integer division
			// gives 3240 / 100 = 32.
			_itemHeight = CommonGraphics.Render.Height * 3 / 100;
			AddItem("Resume", ResumeGame);
            if (!Guide.IsTrialMode)
            {
                AddItem("Change Deck", ExecuteDeckOptions);
                AddItem("Change Playmat", ExecutePlaymatOptions);
            }
            AddItem("How to Play", ExecuteManual);
			// The starting label shows the current hint setting. ToggleHintMode later finds this
			// item by its "Hint Mode" prefix, so the label must keep that prefix.
			string hintText = CommonGraphics.HintMode ? "Hint Mode: On" : "Hint Mode: Off";
            AddItem(hintText, ToggleHintMode);
            AddItem("Sound", ExecuteSound);
			AddItem("Leave Game", LeaveGame);

			base.Initialize();
        }
        #endregion
        #region Methods
        protected void ResumeGame()
        {
            // Input is released first, so this menu no longer reacts to buttons while UnPause
            // listeners take over.
            DetachFromControl();

            if (UnPause != null)
			{
				UnPause(this, EventArgs.Empty);
			}
        }
        protected void ExecuteDeckOptions()
        {
            DetachFromControl();
            DeckOptions options = new DeckOptions(Game);
            // Closing the dialog comes back through DialogClosed, which undoes the hiding and
            // detaching done here.
            options.DialogClosed += new EventHandler(DialogClosed);
            Visible = false;
            Game.Components.Add(options);
        }

        protected void ExecutePlaymatOptions()
        {
            DetachFromControl();
            PlaymatOptions options = new PlaymatOptions(Game);
            options.DialogClosed += new EventHandler(DialogClosed);
            Visible = false;
            Game.Components.Add(options);
        }

        protected void ExecuteManual()
        {
            DetachFromControl();
            Manual manual = new Manual(Game);
            // The manual raises CloseManual instead of DialogClosed, but the same handler restores
            // the menu.
            manual.CloseManual += new EventHandler(DialogClosed);
            Visible = false;
            Game.Components.Add(manual);
        }
        protected void ExecuteSound()
        {
            DetachFromControl();
            SoundMenu menu = new SoundMenu(Game);
            menu.DialogClosed += new EventHandler(DialogClosed);
            Visible = false;
            Game.Components.Add(menu);
        }

        protected void ExecuteResolution()
        {
            DetachFromControl();
            Resolution menu = new Resolution(Game);
            menu.DialogClosed += new EventHandler(DialogClosed);
            Visible = false;
            Game.Components.Add(menu);
        }

        protected void ToggleHintMode()
        {
			// The match is by prefix, so both the "On" and "Off" labels are found.
			MenuItem selectedItem = _items.First(i => i.Label.StartsWith("Hint Mode"));
			CommonGraphics.HintMode = !CommonGraphics.HintMode;
			if (selectedItem != null)
			{
				selectedItem.Label = CommonGraphics.HintMode ? "Hint Mode: On" : "Hint Mode: Off";
			}
        }

		protected void LeaveGame()
		{
            DetachFromControl();
			Game.Components.Remove(this);
			// The match uses the exact type, so subclasses of these components are not found or
			// removed.
			BidSuitDialog bidSuit = (BidSuitDialog)Game.Components.FirstOrDefault(c => c.GetType() == typeof(BidSuitDialog));
			if (bidSuit != null)
                Game.Components.Remove(bidSuit);

			ScoreBox scorebox = (ScoreBox)Game.Components.FirstOrDefault(c => c.GetType() == typeof(ScoreBox));
			if (scorebox != null)
				Game.Components.Remove(scorebox);

            Playfield playfield = (Playfield)Game.Components.FirstOrDefault(c => c.GetType() == typeof(Playfield));
            if (playfield != null && playfield.GameOver != null)
            {
                playfield.DetachFromControl();
                // The true flag passed with GameOver marks that the player left the game.
                playfield.GameOver(playfield, new GameOverEventArgs(true));
            }
		}

		protected void DialogClosed(object sender, EventArgs e)
		{
			// Whichever dialog raised the event is removed from the game's components.
			GameComponent dialog = (GameComponent)sender;
			Game.Components.Remove(dialog);
			Visible = true;
			AttachToControl();
		}
		#endregion
		#region Drawing
		public override void Draw(GameTime gameTime)
        {
			_spriteBatch.Begin();
            // The 1x1 semi-transparent black pixel is stretched over the whole render target. It
            // is drawn before base.Draw so the menu appears on top of the dark layer.
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
			_spriteBatch.End();
			
			base.Draw(gameTime);
        }
        #endregion
        #region Control
        protected override void AttachToControl()
        {
            base.AttachToControl();
            Input.IControl controller = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
            // Removing the handler before adding it keeps one subscription, even if
            // AttachToControl runs more than once.
            controller.PausePressed -= new EventHandler(control_PausePressed);
            controller.PausePressed += new EventHandler(control_PausePressed);
        }
        protected override void DetachFromControl()
        {
            base.DetachFromControl();
            Input.IControl controller = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
            controller.PausePressed -= new EventHandler(control_PausePressed);
        }
		private void control_PausePressed(object sender, EventArgs e)
		{
            // Pressing pause again closes the menu like Resume, but passes the controller on as
            // the event sender.
            DetachFromControl();
			if (UnPause != null)
				UnPause(sender, EventArgs.Empty);
		}
        #endregion
    }
}
