/*
 * A menu with one item per display mode the adapter supports for the Color surface format, in
 * reverse of the adapter's order. Choosing an item raises the static ResolutionChange event with
 * that mode and the current full-screen flag. The X button toggles the flag, and Cancel closes the
 * menu through DialogClosed. SwitchToMode finds the chosen mode by enumerating the same reversed
 * sequence again.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI.Menu
{
    public class Resolution : BasicMenu
    {
        #region Properties
        /// <summary>
        /// Starts as windowed. X flips it, and SwitchToMode sends its current value.
        /// </summary>
        bool fullScreen = false;
        #endregion
        #region EventHandlers
        public EventHandler DialogClosed;
        /// <summary>
        /// Because the event is static, listeners subscribe on the type and receive changes from
        /// any instance.
        /// </summary>
        public static event EventHandler<ResolutionChangeEventArgs> ResolutionChange;
        #endregion
        #region Constructor
        public Resolution(Game game) : base(game, "Resolution") 
        {
            _itemHeight = CommonGraphics.Render.Height * 3 / 100;

            foreach (var mode in game.GraphicsDevice.Adapter.SupportedDisplayModes[SurfaceFormat.Color].Reverse())
            {
                string resStr = string.Format("{0} x {1}", mode.Width, mode.Height);
                AddItem(resStr, SwitchToMode);
            }

            // When at least one mode exists, the first item is marked active.
            if (_items.Count > 0)
            { _items.First().Active = true; }

            // Draws after components with lower order, such as the pause menu at 100.
            DrawOrder = 1001;
        }
        #endregion
        #region Methods
        protected void SwitchToMode()
        {
            // The item index maps to the same position in the reversed list. For example, with
            // modes [A, B, C] reversed to [C, B, A], an active index of 1 selects B. An index past
            // the end gives null, and no event is raised.
            var mode = Game.GraphicsDevice.Adapter.SupportedDisplayModes[SurfaceFormat.Color].Reverse()
                .Skip(_activeIndex).FirstOrDefault();
            if (ResolutionChange != null && mode != null)
            { ResolutionChange(this, new ResolutionChangeEventArgs(mode, fullScreen)); }
        }
        protected override void AttachToControl()
        {
            base.AttachToControl();
            Input.IControl controller = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
            controller.CancelPressed -= new EventHandler(control_CancelPressed);
            controller.CancelPressed += new EventHandler(control_CancelPressed);
            controller.XPressed -= new EventHandler(control_XPressed);
            controller.XPressed += new EventHandler(control_XPressed);
        }

        protected void control_XPressed(object sender, EventArgs e)
        {
            fullScreen = !fullScreen;
        }
        protected override void DetachFromControl()
        {
            base.DetachFromControl();
            Input.IControl controller = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
            controller.CancelPressed -= new EventHandler(control_CancelPressed);
            controller.XPressed -= new EventHandler(control_XPressed);
        }
        protected void control_CancelPressed(object sender, EventArgs e)
        {
            // Input is released every time, but the sound plays and the event fires only when a
            // listener is attached.
            DetachFromControl();
            if (DialogClosed != null)
            {
                CommonSounds.Play("ItemCancelled");
                DialogClosed(this, EventArgs.Empty);
            }
        }
        #endregion
        #region Drawing
        public override void Draw(GameTime gameTime)
        {
			_spriteBatch.Begin();
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
			_spriteBatch.End();
			
			base.Draw(gameTime);
        }
        #endregion
    }
}
