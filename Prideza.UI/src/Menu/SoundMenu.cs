/*
 * Shows the sound options screen: two integer up-down controls, ranged 0 to 100, for effect and
 * music volume. They are seeded from CommonSounds and copied back on every Update, so changes take
 * effect while the screen is open. Up and down move focus between the two controls, left and right
 * change whichever one is active, and cancel unsubscribes from IControl and raises DialogClosed.
 * Exactly one control is active at a time: effects starts active, and the up and down handlers
 * swap Active and Highlight together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.Input;
using System;

namespace Prideza.UI.Menu
{
    public class SoundMenu : DrawableGameComponent
    {
        private SpriteBatch _batch;
        private Element _title;
        private UpDown<int> _fxVolume;
        private UpDown<int> _musicVolume;

        /// <summary>
        /// Invoked by ExitDialog after the menu has stopped listening for input.
        /// </summary>
        public EventHandler DialogClosed;

        public SoundMenu(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            // Float volumes become whole percentages, and the cast truncates, so 0.756 becomes 75.
            _fxVolume = new UpDown<int>("FX Volume", (int)(CommonSounds.FXVolume * 100), CommonGraphics.GameFont);
            _fxVolume.SetRange(0, 100);
            _fxVolume.Location = new Vector2(CommonGraphics.Render.Width / 3, CommonGraphics.Render.Height / 2);
            _fxVolume.Size = new Vector2(CommonGraphics.Render.Width / 3, 35);
            _fxVolume.Active = true;
            _fxVolume.Highlight = true;

            _musicVolume = new UpDown<int>("Music Volume", (int)(CommonSounds.MusicVolume * 100), CommonGraphics.GameFont);
            _musicVolume.SetRange(0, 100);
            // Music sits 40 pixels below effects, and both are 35 tall, which leaves a 5-pixel
            // gap.
            _musicVolume.Location = new Vector2(_fxVolume.Location.X, _fxVolume.Location.Y + 40);
            _musicVolume.Size = new Vector2(CommonGraphics.Render.Width / 3, 35);

            _title = new Element(Game.Content.Load<Texture2D>("Headers\\Options"));
            _title.Tint = Color.White;
            _title.Scale = ((float)CommonGraphics.Render.Width / (3 * _title.Texture.Width));
            _title.Location = new Vector2(CommonGraphics.Render.Width / 2, (CommonGraphics.Render.Height / 20) + (_title.Texture.Height * _title.Scale / 2));

            _batch = new SpriteBatch(Game.GraphicsDevice);

            AttachToControl();
            // DrawOrder 101 draws this menu after components with lower values.
            DrawOrder = 101;
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Dividing by 100 turns each percentage back into a 0 to 1 float, so 75 becomes 0.75;
            // this runs every frame, not only when a value changes.
            CommonSounds.FXVolume = (float)_fxVolume.Value / 100f;
            CommonSounds.MusicVolume = (float)_musicVolume.Value / 100f;
            base.Update(gameTime);
        }               

        public override void Draw(GameTime gameTime)
        {
            _batch.Begin();
            _batch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
            _title.Draw(_batch);
            _fxVolume.Draw(_batch);
            _musicVolume.Draw(_batch);
            _batch.End();
            base.Draw(gameTime);
        }

        #region Event Handlers

        protected void ExitDialog()
        {
            // Unsubscribing first means a closed menu no longer changes volumes on later presses.
            DetachFromControl();
            if (DialogClosed != null)
                DialogClosed(this, EventArgs.Empty);
        }

        protected void control_CancelPressed(object sender, EventArgs e)
        {
            CommonSounds.Play("ItemCancelled");
            ExitDialog();
        }

        protected void control_LeftPressed(object sender, EventArgs e)
        {
            // Only the active control changes, and the click plays on every press whatever the
            // control does with it.
            if (_fxVolume.Active)
                _fxVolume.Decrease();
            else if (_musicVolume.Active)
                _musicVolume.Decrease();

            CommonSounds.Play("Click");
        }

        protected void control_RightPressed(object sender, EventArgs e)
        {
            if (_fxVolume.Active)
                _fxVolume.Increase();
            else if (_musicVolume.Active)
                _musicVolume.Increase();

            CommonSounds.Play("Click");
        }

        protected void control_UpPressed(object sender, EventArgs e)
        {
            // Pressing up on the top control, or down on the bottom one, does nothing and plays no
            // sound.
            if (_musicVolume.Active)
            {
                CommonSounds.Play("Blip");
                _musicVolume.Active = false;
                _musicVolume.Highlight = false;

                _fxVolume.Active = true;
                _fxVolume.Highlight = true;
            }
        }

        protected void control_DownPressed(object sender, EventArgs e)
        {
            if (_fxVolume.Active)
            {
                CommonSounds.Play("Blip");
                _fxVolume.Active = false;
                _fxVolume.Highlight = false;

                _musicVolume.Active = true;
                _musicVolume.Highlight = true;
            }
        }

        #endregion

        #region Control Utility

        protected void AttachToControl()
        {
            IControl c = (IControl)Game.Services.GetService(typeof(IControl));
            // Each handler is removed before it is added, so repeated calls keep one subscription
            // per event.
            c.CancelPressed -= new EventHandler(control_CancelPressed);
            c.CancelPressed += new EventHandler(control_CancelPressed);

            c.LeftPressed -= new EventHandler(control_LeftPressed);
            c.LeftPressed += new EventHandler(control_LeftPressed);
            c.RightPressed -= new EventHandler(control_RightPressed);
            c.RightPressed += new EventHandler(control_RightPressed);
            c.UpPressed -= new EventHandler(control_UpPressed);
            c.UpPressed += new EventHandler(control_UpPressed);
            c.DownPressed -= new EventHandler(control_DownPressed);
            c.DownPressed += new EventHandler(control_DownPressed);
        }

        protected void DetachFromControl()
        {
            IControl c = (IControl)Game.Services.GetService(typeof(IControl));
            c.CancelPressed -= new EventHandler(control_CancelPressed);

            c.LeftPressed -= new EventHandler(control_LeftPressed);
            c.RightPressed -= new EventHandler(control_RightPressed);
            c.UpPressed -= new EventHandler(control_UpPressed);
            c.DownPressed -= new EventHandler(control_DownPressed);
        }

        #endregion

    }
}
