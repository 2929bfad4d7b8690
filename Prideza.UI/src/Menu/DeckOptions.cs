/*
 * A modal dialog for picking a card back. It shows up to ten backs from the card sheet on a page
 * of five columns and two rows, marks the active back with an additive glow, and stores the choice
 * in CommonGraphics.CurrentCardBack. Initialize calls AttachToControl, which hooks the IControl
 * events. The direction handlers move _activeOption and scroll _firstOption one whole row at a
 * time, and MoveShine places the glow from both values. Confirm takes two presses, the first of
 * which arms the OK button. Confirm and cancel both end in ExitDialog, which unhooks input,
 * disposes the sprite batch and raises DialogClosed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.Input;
using System;
using System.Collections.Generic;
namespace Prideza.UI.Menu
{
    public class DeckOptions : DrawableGameComponent
    {
        /// <summary>
        /// Index into _backs of the highlighted back. The same number becomes
        /// CommonGraphics.CurrentCardBack, which PlayingCard adds to 52 to choose which back to
        /// draw.
        /// </summary>
        private int _activeOption;
        /// <summary>
        /// Index of the first back on the visible page. It stays a multiple of 5, because it starts
        /// that way and only moves by whole rows of 5.
        /// </summary>
        private int _firstOption;
        private Rectangle _containerDimensions;
        private Vector2 _cardDimensions;
        private MenuItem _button;
        private SpriteBatch _spriteBatch;
        private List<PlayingCard> _backs;
        private Element _shine;
        private PlayingCard _previousBack;
        private Element _title;
        private TextPop _labelPop;
        private Element _aButton;
        private TextPop _aLabel;
        private Element _bButton;
        private TextPop _bLabel;
        /// <summary>
        /// This is a public delegate field rather than an event; ExitDialog raises it with this
        /// dialog as the sender.
        /// </summary>
        public EventHandler DialogClosed;
        public DeckOptions(Game game)
            : base(game)
        {
            _activeOption = CommonGraphics.CurrentCardBack;
            // The dialog opens on a page that shows the current back. Backs 0 to 9 use the first
            // page; otherwise the back's row becomes the lower visible row. For example, back 12
            // gives (12/5)*5 - 5 = 5, so the page shows backs 5 to 14, with 12 in the lower row.
            _firstOption = _activeOption < 10 ? 0 : (_activeOption / 5) * 5 - 5;
        }
         public override void Initialize()
        {
            int containerWidth = CommonGraphics.Render.Height * 4 / 3;
            // On screens wider than 4:3, the container is 80% of the render size, offset by a
            // tenth of its width. Otherwise it is 80% of a 4:3 width and centred horizontally. In
            // both cases it starts a seventh of the way down.
            _containerDimensions = Game.GraphicsDevice.Viewport.AspectRatio > 1.3333334f ?
                new Rectangle(CommonGraphics.Render.Width / 10, CommonGraphics.Render.Height / 7,
                CommonGraphics.Render.Width * 4 / 5, CommonGraphics.Render.Height * 4 / 5) :
                new Rectangle(CommonGraphics.Render.Width / 2 - containerWidth * 2 / 5, CommonGraphics.Render.Height / 7,
                containerWidth * 4 / 5, CommonGraphics.Render.Height * 4 / 5);
            // Each card slot is a tenth of the container wide and 3/20 of it tall, which gives the
            // 2:3 shape of a card.
            _cardDimensions = new Vector2(_containerDimensions.Width / 10, _containerDimensions.Width * 3 / 20);
            Color[] cardData = new Color[CommonGraphics.CardSheet.Width * CommonGraphics.CardSheet.Height];
            CommonGraphics.CardSheet.GetData<Color>(cardData);
            _backs = new List<PlayingCard>();
            // The sheet's pixels are read to count how many back designs it holds. Each of the 13
            // columns is sampled at its middle, 90% of the way down the sheet, which falls in the
            // fifth card row.
            int x = CommonGraphics.CardSheet.Width / 13;
            int xOffset = x / 2;
            int y = CommonGraphics.CardSheet.Height * 9 / 10;
            // yOffset turns the sampled pixel row into a start index within the row-major pixel
            // array.
            int yOffset = y * CommonGraphics.CardSheet.Width;

            for (int i = 0; i < 13; i++)
            {
                Color color = cardData[i * x + xOffset + yOffset];
                // The first fully transparent sample ends the scan, so _backs holds only the
                // leading run of drawn designs, up to 13.
                if (color.A == 0)
                {
                    break;
                }
                // Values from 52 upward address the fifth sheet row. UseValue makes each card draw
                // its own value instead of being replaced by the current back.
                PlayingCard pc = new PlayingCard(CommonGraphics.CardSheet, 52 + i);
                pc.UseValue = true;
                // The scale maps the width of one sheet cell onto the width of a slot.
                pc.Scale = _cardDimensions.X / x;
                _backs.Add(pc);
            }
            // Each slot is a fifth of the container wide and a third tall. The third row holds the
            // preview, the OK button and the controller hints.
            int xSpace = (_containerDimensions.Width / 5);
            int ySpace = (_containerDimensions.Height / 3);
            // Card 52 without UseValue draws whichever back is current, so this preview shows the
            // back in use. It is drawn at half the slot size.
            _previousBack = new PlayingCard(CommonGraphics.CardSheet, 52);
            _previousBack.Scale = _cardDimensions.X / (x * 2f);
            _previousBack.Location = new Vector2(_containerDimensions.X + _cardDimensions.X / 4, _containerDimensions.Y + ySpace * 2 + (_cardDimensions.Y / 4) + 50);
            _labelPop = new TextPop("Current\nBack");
            Vector2 measures = CommonGraphics.GameFont.MeasureString(_labelPop.Text);
            _labelPop.Scale = 1f;
            _labelPop.Tint = Color.White;
            _labelPop.Location = new Vector2(10 + _previousBack.Location.X
                + _cardDimensions.X / 4 + measures.X / 2, _previousBack.Location.Y);
            Vector2 buttonSize = new Vector2(_containerDimensions.Width / 5, _containerDimensions.Height * 0.05f);
            _button = new MenuItem(Game.GraphicsDevice, "OK", Color.Black, Color.SteelBlue,
                new Vector2(CommonGraphics.Render.Width / 2, _containerDimensions.Y + ySpace * 2 + buttonSize.Y / 2 + 125), buttonSize, null);
            Vector2 glowSize = new Vector2(_cardDimensions.X * 1.5f, _cardDimensions.Y * 1.5f);
            _shine = new Element(CommonGraphics.GlowTexture);
            _shine.Size = new Vector2(glowSize.X / CommonGraphics.GlowTexture.Width, glowSize.Y / CommonGraphics.GlowTexture.Height);
            _shine.Tint = Color.Yellow;
            // The glow is placed by the active back's position on the page: column active % 5 and
            // row active / 5. Draw uses the same formula for the card slots, so the glow lands
            // behind the highlighted card.
            int activeOption = _activeOption - _firstOption;
            _shine.Location = new Vector2(_containerDimensions.X + (activeOption % 5) * xSpace + xSpace / 2,
                _containerDimensions.Y + (activeOption / 5) * ySpace + ySpace / 2 + 50);
            _title = new Element(Game.Content.Load<Texture2D>("Headers\\ChangeDeck"));
            _title.Tint = Color.White;
            _title.Scale = CommonGraphics.Render.Width / (3f * _title.Texture.Width);
            _title.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 20 + (_title.Texture.Height * _title.Scale) / 2f);
            _aButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(0, 0, 200, 200));
            _aButton.Location = new Vector2(_containerDimensions.X + _containerDimensions.Width, _button.Location.Y);
            // For example, a render width of 1920 gives a scale of about 0.25, so the 200-pixel
            // controller icons are drawn about 50 pixels wide.
            _aButton.Scale = CommonGraphics.Render.Width / 7680.0005f;
            _aButton.Tint = Color.White;
            _aLabel = new TextPop("Select Card Back", Color.White);
            measures = CommonGraphics.GameFont.MeasureString(_aLabel.Text);
            // The label sits left of the icon, by half the icon's scaled width plus half the text
            // width.
            _aLabel.Location = new Vector2(_containerDimensions.X + _containerDimensions.Width - 100f * _aButton.Scale - measures.X / 2f,
                _button.Location.Y);
            _aLabel.Scale = 1f;
            _bButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(200, 0, 200, 200));
            _bButton.Location = new Vector2(_containerDimensions.X + _containerDimensions.Width, _button.Location.Y + 200f * _aButton.Size.Y);
            _bButton.Scale = _aButton.Scale;
            _bButton.Tint = Color.White;
            _bLabel = new TextPop("Cancel", Color.White);
            measures = CommonGraphics.GameFont.MeasureString(_bLabel.Text);
            _bLabel.Location = new Vector2(_containerDimensions.X + _containerDimensions.Width - 100f * _aButton.Scale - measures.X / 2f,
                _bButton.Location.Y);
            _bLabel.Scale = 1f;
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // A DrawOrder of 101 draws the dialog after components with a lower DrawOrder, so it
            // lies over them.
            DrawOrder = 101;
            // Input is hooked here rather than in the constructor, so key presses before
            // Initialize are not handled.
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
            // The shadow texture, tinted black, darkens the whole render area before the title is
            // drawn.
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
            _title.Draw(_spriteBatch);
            _spriteBatch.End();
            int xSpace = (_containerDimensions.Width / 5);
            int ySpace = (_containerDimensions.Height / 3);
            // The glow is drawn in its own additive batch before the cards, so it brightens the
            // area around the highlighted card beneath it.
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            _shine.Draw(_spriteBatch);
            _spriteBatch.End();
            _spriteBatch.Begin();
            int i;
            // At most ten backs are laid out and drawn, starting at _firstOption, with slot i at
            // column i % 5 and row i / 5. Locations are reassigned every frame because scrolling
            // changes which back fills each slot.
            for (i = 0; i + _firstOption < _backs.Count && i < 10; i++)
            {
                _backs[i + _firstOption].Location = new Vector2(_containerDimensions.X + (i % 5) * xSpace + xSpace / 2,
                    _containerDimensions.Y + (i / 5) * ySpace + ySpace / 2 + 50);
                _backs[i + _firstOption].Draw(_spriteBatch);
            }
            _previousBack.Draw(_spriteBatch);
            _labelPop.Draw(_spriteBatch, CommonGraphics.GameFont);
            _button.Draw(_spriteBatch);
            _aButton.Draw(_spriteBatch);
            _aLabel.Draw(_spriteBatch, CommonGraphics.GameFont);
            _bButton.Draw(_spriteBatch);
            _bLabel.Draw(_spriteBatch, CommonGraphics.GameFont);
            float arrowScale = CommonGraphics.Render.Width * 1f / (25f * CommonGraphics.Arrow.Width);
            // An up arrow, rotated by pi, appears above the first row when earlier rows exist.
            if (_firstOption > 0)
            {
                _spriteBatch.Draw(CommonGraphics.Arrow, new Vector2(CommonGraphics.Render.Width / 2,
                    _backs[_firstOption].Location.Y - (CommonGraphics.CardSheet.Height * _backs[_firstOption].Scale) * 0.15f),
                    null, new Color(127, 127, 0, 5), (float)Math.PI, new Vector2(CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2),
                    arrowScale, SpriteEffects.None, 0);
            }
            // A down arrow appears below the second row when backs beyond this page exist.
            // _backs[_firstOption + 5] must exist in that case, because the count is above
            // _firstOption + 10.
            if (_firstOption + 10 < _backs.Count)
            {
                _spriteBatch.Draw(CommonGraphics.Arrow, new Vector2(CommonGraphics.Render.Width / 2,
                    _backs[_firstOption + 5].Location.Y + (CommonGraphics.CardSheet.Height * _backs[_firstOption].Scale) * 0.15f),
                    null, new Color(127, 127, 0, 5), 0f, new Vector2(CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2),
                    arrowScale, SpriteEffects.None, 0);
            }
            _spriteBatch.End();
            base.Draw(gameTime);
        }
        public void AttachToControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            // Each handler is removed before it is added, so repeated calls leave a single
            // subscription; a new delegate to the same method equals the existing one, so the
            // removal finds it.
            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.LeftPressed += new EventHandler(control_LeftPressed);
            control.RightPressed -= new EventHandler(control_RightPressed);
            control.RightPressed += new EventHandler(control_RightPressed);
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.UpPressed += new EventHandler(control_UpPressed);
            control.DownPressed -= new EventHandler(control_DownPressed);
            control.DownPressed += new EventHandler(control_DownPressed);
            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed);
            control.ConfirmPressed += new EventHandler(control_ConfirmPressed);
            control.CancelPressed -= new EventHandler(control_CancelPressed);
            control.CancelPressed += new EventHandler(control_CancelPressed);
        }
        public void DetachFromControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.RightPressed -= new EventHandler(control_RightPressed);
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.DownPressed -= new EventHandler(control_DownPressed);
            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed);
            control.CancelPressed -= new EventHandler(control_CancelPressed);
        }
        protected void control_LeftPressed(object sender, EventArgs e)
        {
            // Left is blocked in the first column of a row. The check uses the absolute index,
            // which matches the page column because _firstOption is a multiple of 5.
            if (_activeOption % 5 > 0)
            {
                _activeOption--;
                MoveShine();
                CommonSounds.Play("Click");
            }
            else
            {
                CommonSounds.Play("NotAllowed");
            }
            // Any navigation key disarms the OK button, so confirm must again be pressed twice.
            _button.Active = false;
        }
        protected void control_RightPressed(object sender, EventArgs e)
        {
            // Right stops at the last column and at the last back, so the cursor cannot move past
            // the end of a short final row.
            if (_activeOption % 5 < 4 && _activeOption < _backs.Count - 1)
            {
                _activeOption++;
                MoveShine();
                CommonSounds.Play("Click");
            }
            else
            {
                CommonSounds.Play("NotAllowed");
            }
            _button.Active = false;
        }
        protected void control_UpPressed(object sender, EventArgs e)
        {
            // Up needs a row above the current one. If the new index falls before the page, the
            // page scrolls up one row.
            if (_activeOption > 4)
            {
                _activeOption -= 5;
                CommonSounds.Play("Click");
            }
            else
            {
                CommonSounds.Play("NotAllowed");
            }
            if (_activeOption < _firstOption)
            {
                _firstOption -= 5;
            }
            MoveShine();
            _button.Active = false;
        }
        protected void control_DownPressed(object sender, EventArgs e)
        {
            // Down moves a full row when that back exists. Otherwise, if the last row is short and
            // the cursor's column lies past its end, the cursor jumps to the last back. For
            // example, with 12 backs and active 8: index 13 does not exist, 12 % 5 = 2 and 8 % 5 =
            // 3 ≥ 2, so active becomes 11.
            if (_activeOption + 5 < _backs.Count)
            {
                _activeOption += 5;
                CommonSounds.Play("Click");
            }
            else if (_backs.Count % 5 != 0 && _activeOption % 5 >= _backs.Count % 5)
            {
                _activeOption = _backs.Count - 1;
                CommonSounds.Play("Click");
            }
            else
            {
                CommonSounds.Play("NotAllowed");
            }
            // If the new index lies past the ten visible slots, the page scrolls down one row; for
            // example, with first 0, moving from 7 to 12 makes first 5.
            if (_activeOption > _firstOption + 9)
            {
                _firstOption += 5;
            }
            MoveShine();
            _button.Active = false;
        }
        protected void control_ConfirmPressed(object sender, EventArgs e)
        {
            // The first confirm only arms the OK button. A second confirm while it is armed stores
            // the choice and closes the dialog.
            if (!_button.Active)
            {
                _button.Active = true;
                CommonSounds.Play("ItemSelected");
            }
            else
            {
                // The index goes straight into CurrentCardBack, which PlayingCard adds to 52 to
                // choose the back.
                CommonGraphics.CurrentCardBack = _activeOption;
                CommonSounds.Play("Blip");
                ExitDialog();
            }
        }
        protected void control_CancelPressed(object sender, EventArgs e)
        {
            CommonSounds.Play("ItemCancelled");
            ExitDialog();
        }
        protected void ExitDialog()
        {
            // Input is unhooked first, so no further key events reach the closed dialog. The
            // sprite batch is disposed here, so Draw must not run after this.
            DetachFromControl();
            _spriteBatch.Dispose();
            if (DialogClosed != null)
            {
                DialogClosed(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Places the glow from the index relative to the page. It is called after each move, so
        /// the glow follows both _activeOption and any scrolling.
        /// </summary>
        private void MoveShine()
        {
            int xSpace = (_containerDimensions.Width / 5);
            int ySpace = (_containerDimensions.Height / 3);
            int activeOption = _activeOption - _firstOption;
            _shine.Location = new Vector2(_containerDimensions.X + (activeOption % 5) * xSpace + xSpace / 2,
                _containerDimensions.Y + (activeOption / 5) * ySpace + ySpace / 2 + 50);
        }
    }
}
