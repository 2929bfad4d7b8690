/*
 * Base for vertical menus: a title (image or text) above a column of items that starts at
 * mid-screen and scrolls. Subclasses call AddItem before Initialize, which attaches the up, down
 * and confirm handlers to the IControl service. Up and down move the single active item. When that
 * item would leave the visible band between half and five sixths of the screen height,
 * _startingItem shifts by one and RepositionItems lays every item out again. Draw shows items from
 * _startingItem down to that band's lower edge, plus arrows for items scrolled off above or below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prideza.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI.Menu
{
    public class BasicMenu : DrawableGameComponent
    {
        protected List<MenuItem> _items;
        /// <summary>
        /// Index of the highlighted item; it starts at 0, matching AddItem marking the first added
        /// item active.
        /// </summary>
        protected int _activeIndex;
        /// <summary>
        /// Index of the item drawn at the top of the list, at Height/2.
        /// </summary>
        protected int _startingItem;
        protected TextPop _titlePop;
        protected Element _titleImage;
        /// <summary>
        /// Fixed item height a subclass sets before AddItem; 0 means the font's line height is used
        /// instead.
        /// </summary>
        protected int _itemHeight;

        protected SpriteBatch _spriteBatch;

        public MenuItem ActiveItem
        {
            // Requires at least one item; with an empty list the indexer throws.
            get { return _items[_activeIndex]; }
        }

        public BasicMenu(Game game)
            : base(game)
        {
            _items = new List<MenuItem>();
        }

        public BasicMenu(Game game, string title)
            : this(game)
        {
            _titleImage = null;
            _titlePop = new TextPop(title);
            _titlePop.Tint = Color.Black;
            _titlePop.Location = new Vector2(CommonGraphics.Render.Width / 2, 75);
            _titlePop.Scale = 1.5f;
        }

        public BasicMenu(Game game, Texture2D title)
            : this(game)
        {
            _titlePop = null;
            _titleImage = new Element(title);
            _titleImage.Tint = Color.White;
            // Scales the title image to one third of the screen width; a 1280-wide screen and a
            // 400-pixel title give 1280/1200, about 1.07.
            _titleImage.Scale = CommonGraphics.Render.Width / (3f * title.Width);
            // The centre sits half the scaled image height below Height/20; with a 720-high
            // screen, a 150-pixel title and that scale, y is 36 + 80 = 116.
            _titleImage.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 20 + (title.Height * _titleImage.Scale / 2));
        }

        public override void Initialize()
        {
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // Subclasses such as OptionMenu add their items before calling base.Initialize, so
            // input is hooked up only after the list exists.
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

            if (_titleImage != null)
            {
                _titleImage.Draw(_spriteBatch);
            }
            else if (_titlePop != null)
            {
                _titlePop.Draw(_spriteBatch, CommonGraphics.TitleFont);
            }

            bool hasNextItems = false;
            int lastItem = 0;
            for (int i = _startingItem; i < _items.Count; i++)
            {
                // The lower limit is Height/2 + Height/3 in integer maths: on a 720-high screen
                // rows must be above 600. The first row at or past it ends the loop and marks that
                // more items lie below.
                if (_items[i].Location.Y < CommonGraphics.Render.Height / 2 + CommonGraphics.Render.Height / 3)
                {
                    _items[i].Draw(_spriteBatch);
                    lastItem = i;
                }
                else
                {
                    hasNextItems = true;
                    break;
                }
            }

            // The arrow is drawn one fifth as wide as the last visible item's texture; this reads
            // _items[lastItem], so it needs at least one item.
            float ArrowScale = (_items[lastItem].Texture.Width / (5f * CommonGraphics.Arrow.Width));
            // The up arrow, rotated by π, sits above the first visible item whenever the list has
            // scrolled.
            if (_startingItem > 0)
            {
                _spriteBatch.Draw(CommonGraphics.Arrow, new Vector2(_items[_startingItem].Location.X, _items[_startingItem].Location.Y - (_items[_startingItem].Texture.Height) - (CommonGraphics.Arrow.Height * 0.5f * ArrowScale)), null, new Color(127, 127, 0, 5), (float)Math.PI, new Vector2(CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2), ArrowScale, SpriteEffects.None, 0);
            }
            // The down arrow sits below the last drawn item when a row was cut off at the band's
            // lower edge.
            if (hasNextItems)
            {
                _spriteBatch.Draw(CommonGraphics.Arrow, new Vector2(_items[lastItem].Location.X, _items[lastItem].Location.Y + (_items[lastItem].Texture.Height) + (CommonGraphics.Arrow.Height * 0.5f * ArrowScale)), null, new Color(127, 127, 0, 5), 0, new Vector2(CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2), ArrowScale, SpriteEffects.None, 0);
            }

            _spriteBatch.End();
            base.Draw(gameTime);
        }

        protected virtual void AttachToControl()
        {
            IControl c = (IControl)this.Game.Services.GetService(typeof(IControl));
            // Removing before adding keeps exactly one subscription per handler, so re-attaching
            // after a sub-dialog does not make one press fire twice.
            c.ConfirmPressed -= control_ConfirmPressed;
            c.ConfirmPressed += control_ConfirmPressed;
            c.UpPressed -= control_UpPressed;
            c.UpPressed += control_UpPressed;
            c.DownPressed -= control_DownPressed;
            c.DownPressed += control_DownPressed;
        }

        protected virtual void DetachFromControl()
        {
            IControl c = (IControl)this.Game.Services.GetService(typeof(IControl));
            c.ConfirmPressed -= control_ConfirmPressed;
            c.UpPressed -= control_UpPressed;
            c.DownPressed -= control_DownPressed;
        }

        protected virtual void control_UpPressed(object sender, EventArgs e)
        {
            if (_activeIndex > 0)
            {
                CommonSounds.Play("Click");
                _items[_activeIndex].Active = false;
                _activeIndex--;
                _items[_activeIndex].Active = true;
            }
            else
            {
                CommonSounds.Play("NotAllowed");
            }

            // Scrolls back when the new active item is above mid-screen; after repositioning it
            // lands at Height/2. At the top with nothing scrolled, item 0 sits at exactly
            // Height/2, so no scroll happens.
            if (_items[_activeIndex].Location.Y < CommonGraphics.Render.Height / 2)
            {
                _startingItem--;
                RepositionItems();
            }
        }

        protected virtual void control_DownPressed(object sender, EventArgs e)
        {
            if (_activeIndex < _items.Count - 1)
            {
                CommonSounds.Play("Click");
                _items[_activeIndex].Active = false;
                _activeIndex++;
                _items[_activeIndex].Active = true;
            }
            else
            {
                CommonSounds.Play("NotAllowed");
            }
            // With a 720-high screen and 21-pixel rows, rows sit at 360 + 21k, so row 12 at 612 is
            // the first past 600; moving onto it sets _startingItem to 1.
            if (_items[_activeIndex].Location.Y >= CommonGraphics.Render.Height / 2 + CommonGraphics.Render.Height / 3)
            {
                _startingItem++;
                RepositionItems();
            }
        }

        protected void RepositionItems()
        {
            int Column = CommonGraphics.Render.Height / 2;
            for (int i = 0; i < _items.Count; i++)
            {
                // The offset uses each row's own texture height, so rows stack evenly only when
                // all items share a height.
                int Offset = (i - _startingItem) * _items[i].Texture.Height;
                _items[i].Location = new Vector2(CommonGraphics.Render.Width / 2, Column + Offset);
            }
        }

        protected virtual void control_ConfirmPressed(object sender, EventArgs e)
        {
            // Items with no action do nothing and play no sound on confirm.
            if (_items[_activeIndex].Execute != null)
            {
                CommonSounds.Play("ItemSelected");
                _items[_activeIndex].Execute();
            }
        }

        protected void AddItem(string label, Action execute)
        {
            MenuItem last = _items.LastOrDefault();
            float yPoint;
            if (last != null)
            {
                // Stacks under the previous item by its texture height; the first item starts at
                // mid-screen, where RepositionItems also puts row _startingItem.
                yPoint = last.Location.Y + last.Texture.Height;
            }
            else
            {
                yPoint = CommonGraphics.Render.Height / 2;
            }

            Vector2 stringSize = CommonGraphics.GameFont.MeasureString(label);

            //Info: We want to make a menu that is 1/3 of the screen
            //Info: The font height is appropriate for the assigned text height
            //Info: Width, height
            MenuItem item = new MenuItem(Game.GraphicsDevice, label, Color.Black, Color.SteelBlue, new Vector2(CommonGraphics.Render.Width / 2, yPoint), new Vector2(CommonGraphics.Render.Width / 3, _itemHeight > 0 ? _itemHeight : stringSize.Y), execute);
            // Only the first item added starts active, in step with _activeIndex 0.
            item.Active = _items.Count == 0;
            _items.Add(item);
        }
    }
}
