/*
 * Shows a full-screen, paged manual over a dark shadow, with a title, left and right arrows and a
 * Return prompt. Initialize loads the title, finds pages by probing for Manual\Page1, Page2 and so
 * on, builds the prompt and subscribes to the left, right and cancel events of the IControl
 * service. The left and right handlers move _currentPage within the loaded pages, and Draw reads
 * it each frame. Cancel unsubscribes and raises CloseManual.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.Input;

namespace Prideza.UI
{
    public class Manual : DrawableGameComponent
    {
        private Element _title;
        private List<Element> _pages;
        private int _currentPage;
        private Element _bButton;
        private TextPop _bLabel;
        private SpriteBatch _spriteBatch;

        public Manual(Game game)
            : base(game)
        {
            _currentPage = 0;
            // A high DrawOrder draws the manual after components with lower values, so it covers
            // them.
            DrawOrder = 1002;
        }

        public override void Initialize()
        {
            _title = new Element(Game.Content.Load<Texture2D>("Manual\\Manual"));
            _title.Tint = Color.White;
            // This scale makes the title one third of the render width.
            _title.Scale = ((float)CommonGraphics.Render.Width / (3 * _title.Texture.Width));
            _title.Location = new Vector2(CommonGraphics.Render.Width / 2, (CommonGraphics.Render.Height / 20) + (_title.Texture.Height * _title.Scale / 2));            

            string pageAsset;
            Element pageTemp;
            bool searchDone = false;
            int index;
            index = 1;
            _pages = new List<Element>();
            // Pages are found by checking for each compiled .xnb under the content root, counting
            // up from 1 and stopping at the first missing number: with Page1 to Page3 present the
            // list holds three pages, and a Page5 that follows a missing Page4 is never loaded.
            // Backslashes become the platform separator for the file check.
            while (!searchDone)
            {
                pageAsset = string.Format("Manual\\Page{0}", index);
                if(System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, Game.Content.RootDirectory,
                    pageAsset.Replace('\\', System.IO.Path.DirectorySeparatorChar) + ".xnb")))
                {
                    pageTemp = new Element(Game.Content.Load<Texture2D>(pageAsset));
                    pageTemp.Tint = Color.White;
                    pageTemp.Scale = 1;
                    pageTemp.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2);
                    _pages.Add(pageTemp);
                    index++;
                }
                else
                {
                    searchDone = true;
                }
            }

            _bButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(200, 0, 200, 200));
            _bButton.Tint = Color.White;
            // The button is a 200-pixel cell of ControllerSheet scaled by the render width divided
            // by 8000, so a 1280-wide render gives 0.16 and a 32-pixel button, placed relative to
            // the screen centre.
            _bButton.Scale = ((float)CommonGraphics.Render.Width / (8000));
            _bButton.Location = new Vector2(CommonGraphics.Render.Width / 2 + 400 - (200 * _bButton.Scale), CommonGraphics.Render.Height / 2 + 300 + (200 * _bButton.Scale));

            _bLabel = new TextPop("Return", Color.White);
            Vector2 bLabelSize = CommonGraphics.GameFont.MeasureString("Return");
            // The label's text height becomes 180/200 of the button's scaled cell height, and the
            // label is placed left of the button at the same Y.
            _bLabel.Scale = (180 * _bButton.Scale) / bLabelSize.Y;
            _bLabel.Location = new Vector2(_bButton.Location.X - (bLabelSize.X / 2) - (_bButton.Scale * 200), _bButton.Location.Y);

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
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
            _title.Draw(_spriteBatch);
            // With no pages, the title and prompt are still drawn, and neither arrow condition
            // holds; this check keeps an empty list from being indexed.
            if (_pages.Count > 0)
                _pages[_currentPage].Draw(_spriteBatch);
            
            // Each arrow appears only when a page exists in that direction, matching the bounds
            // the handlers enforce.
            if (_currentPage > 0)
                _spriteBatch.Draw(CommonGraphics.Arrow, new Vector2(CommonGraphics.Render.Width / 2 - 400, CommonGraphics.Render.Height / 2), null,
                    new Color(127, 127, 0, 5), (float)(Math.PI / 2), new Vector2(CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2), 0.5f, SpriteEffects.None, 0);
            if (_currentPage < _pages.Count - 1)
                _spriteBatch.Draw(CommonGraphics.Arrow, new Vector2(CommonGraphics.Render.Width / 2 + 400, CommonGraphics.Render.Height / 2), null,
                    new Color(127, 127, 0, 5), (float)(3 * Math.PI / 2), new Vector2(CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2), 0.5f, SpriteEffects.None, 0);

            _bButton.Draw(_spriteBatch);
            _bLabel.Draw(_spriteBatch, CommonGraphics.GameFont);
            _spriteBatch.End();

            base.Draw(gameTime);
        }

        #region Event Handlers

        protected void control_LeftPressed(object sender, EventArgs e)
        {
            // Pressing past either end plays NotAllowed and leaves the page unchanged.
            if (_currentPage > 0)
            {
                CommonSounds.Play("Click");
                _currentPage--;
            }
            else
                CommonSounds.Play("NotAllowed");
        }

        protected void control_RightPressed(object sender, EventArgs e)
        {
            if (_currentPage < _pages.Count - 1)
            {
                CommonSounds.Play("Click");
                _currentPage++;
            }
            else
                CommonSounds.Play("NotAllowed");
        }

        public event EventHandler CloseManual;

        protected void control_CancelPressed(object sender, EventArgs e)
        {
            CommonSounds.Play("ItemCancelled");
            // Unsubscribing before raising CloseManual stops the closed manual from turning pages
            // on later presses.
            DetachFromControl();
            if (CloseManual != null)
                CloseManual(this, EventArgs.Empty);
        }

        #endregion
        
        #region Control Utility

        protected void AttachToControl()
        {
            IControl c = (IControl)Game.Services.GetService(typeof(IControl));
            // Each handler is removed before it is added, so calling this more than once leaves
            // one subscription rather than duplicates that would move two pages per press.
            c.LeftPressed -= new EventHandler(control_LeftPressed);
            c.LeftPressed += new EventHandler(control_LeftPressed);
            c.RightPressed -= new EventHandler(control_RightPressed);
            c.RightPressed += new EventHandler(control_RightPressed);

            c.CancelPressed -= new EventHandler(control_CancelPressed);
            c.CancelPressed += new EventHandler(control_CancelPressed);
        }

        protected void DetachFromControl()
        {
            IControl c = (IControl)Game.Services.GetService(typeof(IControl));
            c.LeftPressed -= new EventHandler(control_LeftPressed);
            c.RightPressed -= new EventHandler(control_RightPressed);

            c.CancelPressed -= new EventHandler(control_CancelPressed);
        }

        #endregion
    }
}
