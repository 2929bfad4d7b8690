/*
 * Shows the credits page over a darkened full-screen backdrop and closes when Confirm, Pause or
 * Cancel is pressed. Initialize builds the page element and sprite batch, then subscribes one
 * leave handler to those three events of the IControl service. That handler plays a sound,
 * unsubscribes itself, and raises ExitMenu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Prideza.UI.Animation;
using IControl = Prideza.Input.IControl;

namespace Prideza.UI
{
    public class CreditDisplay : DrawableGameComponent
    {
        public event EventHandler ExitMenu;

        private Element _page;

        private SpriteBatch _spriteBatch = null;

		public CreditDisplay(Game game)
			: base(game)
		{
            // Components with a lower DrawOrder draw first, so this value puts the credits over
            // them.
            DrawOrder = 1002;
		}

		public override void Initialize()
		{
            _page = new Element(CommonGraphics.Credit);
            _page.Tint = Color.White;
            _page.Scale = 1.0f;
            // Places the page at the centre point of the render area.
            _page.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2);

			_spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            AttachToControl();
            base.Initialize();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			_spriteBatch.Begin();
            // ShadowTexture is stretched over the whole render area and tinted black, covering
            // whatever was drawn earlier.
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
            _page.Draw(_spriteBatch);
            _spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Confirm, Pause and Cancel all lead here. The handlers are removed before ExitMenu is
        /// raised, so later presses no longer reach this component.
        /// </summary>
        protected void control_LeavePressed(object sender, EventArgs e)
        {
            CommonSounds.Play("ItemCancelled");
            DetachFromControl();
            if (ExitMenu != null)
                ExitMenu(this, EventArgs.Empty);
        }

        protected void AttachToControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            // Each -= before += keeps the handler attached at most once, even if this method runs
            // again.
            control.ConfirmPressed -= new EventHandler(control_LeavePressed);
            control.ConfirmPressed += new EventHandler(control_LeavePressed);

            control.PausePressed -= new EventHandler(control_LeavePressed);
            control.PausePressed += new EventHandler(control_LeavePressed);

            control.CancelPressed -= new EventHandler(control_LeavePressed);
            control.CancelPressed += new EventHandler(control_LeavePressed);
        }

        protected void DetachFromControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            control.ConfirmPressed -= new EventHandler(control_LeavePressed);
            control.PausePressed -= new EventHandler(control_LeavePressed);
            control.CancelPressed -= new EventHandler(control_LeavePressed);
        }

	}
}
