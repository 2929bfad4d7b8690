/*
 * Draws one bid panel: a box whose top and bottom caps keep their proportions while the middle
 * strip stretches to the box height, with a title, the bid text and, when DrawControls is set,
 * minus and plus buttons and an optional recommended-bid line. Position, size and tint come
 * through IAnimable so animations can drive the whole panel, while MinusColor and PlusColor tint
 * one button and register a fade with the animation Manager. Draw reads only the current fields,
 * so changes to Bid, Hint or DrawControls show on the next frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.UI.Animation;

namespace Prideza.UI
{
    public class BidBox : IAnimable
    {
        private Vector2 _location;
        private float _scale;
        private Vector2 _size;
        private float _rotation;
        private Color _tint;
        private Texture2D _texture;
        private string _name;
        private int _bid;
        private int _hint;
        private bool _drawControls;
        private FadeEffect _minusFade;
        private FadeEffect _plusFade;
        private Element _minusButton;
        private Element _plusButton;

        public Texture2D Texture { get { return _texture; } set { _texture = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public int Bid { get { return _bid; } set { _bid = value; } }
        public int Hint { get { return _hint; } set { _hint = value; } }
        public bool DrawControls { get { return _drawControls; } set { _drawControls = value; } }
        public Color MinusColor
        {
            get { return _minusButton.Tint; }
            // Sets the tint at once, cancels the fade still held in _minusFade, then registers a
            // new FadeEffect built with 500 and LightGray, the same tint the constructor gives the
            // button; PlusColor repeats these steps for the plus button.
            set
            {
                _minusButton.Tint = value;
                if (_minusFade != null)
                    _minusFade.Cancel();
                _minusFade = new FadeEffect(_minusButton, 500, Color.LightGray);
                Prideza.UI.Animation.Manager.AddAnimation(_minusFade);
            }
        }
        public Color PlusColor
        {
            get { return _plusButton.Tint; }
            set
            {
                _plusButton.Tint = value;
                if (_plusFade != null)
                    _plusFade.Cancel();
                _plusFade = new FadeEffect(_plusButton, 500, Color.LightGray);
                Prideza.UI.Animation.Manager.AddAnimation(_plusFade);
            }
        }

        #region IAnimable Implementation

        public Vector2 Location { get { return _location; } set { _location = value; } }
        public float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // One scale makes the box square. Button scale is size.X*2/(30*ButtonMetrics.X),
                // so each drawn button is size.X/15 wide whatever the cell width: a 150-wide box
                // gives 10-pixel buttons.
                _scale = value;
                _size.X = _scale;
                _size.Y = _scale;
                _minusButton.Scale = _size.X * 2f / (30.0f * CommonGraphics.ButtonMetrics.X);
                _plusButton.Scale = _minusButton.Scale;
            }
        }
        public Vector2 Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                _minusButton.Scale = _size.X * 2f / (30.0f * CommonGraphics.ButtonMetrics.X);
                _plusButton.Scale = _minusButton.Scale;
            }
        }
        public float Rotation { get { return _rotation; } set { _rotation = value; } }
        public Color Tint { get { return _tint; } set { _tint = value; } }

        #endregion IAnimable Implementation

        public BidBox(Texture2D texture, string name)
        {
            _texture = texture;
            _name = name;
            // The buttons must exist before Scale or Size is set, because those setters use them;
            // minus is the first ButtonMetrics-sized cell of ButtonSheet and plus is the cell to
            // its right.
            _minusButton = new Element(CommonGraphics.ButtonSheet,
                                        new Rectangle(0, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y));
            _plusButton = new Element(CommonGraphics.ButtonSheet,
                                        new Rectangle((int)CommonGraphics.ButtonMetrics.X, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y));
            _minusButton.Tint = Color.LightGray;
            _plusButton.Tint = Color.LightGray;
        }

        public void Draw(SpriteBatch batch)
        {
            // A new box has zero size and is skipped here; a zero width would also make ratio zero
            // and divide middle by zero.
            if (Size.X <= 0f)
                return;
            
            // Stretch vertically, don't stretch contents
            float ratio = _size.X / CommonGraphics.BoxTop.Width;
            // Caps are scaled by the width ratio to keep their aspect, and middle turns the
            // leftover height back into source rows because Draw scales by ratio again: Size
            // (200,300) with BoxTop 100x20 and a 20-tall BoxBottom gives ratio 2, top and bottom
            // 40, extra 220, and middle 110 rows drawn 220 pixels tall.
            float top = CommonGraphics.BoxTop.Height * ratio;
            float bottom = CommonGraphics.BoxBottom.Height * ratio;
            float extra = _size.Y - (top + bottom);
            float middle = extra / ratio;
            // Bad Gradient Fix:
            batch.Draw(CommonGraphics.BoxMiddle, new Vector2(_location.X, top + _location.Y), new Rectangle(0, 0, CommonGraphics.BoxMiddle.Width, (int)(middle + 10)), Color.White, 0f, Vector2.Zero, ratio, SpriteEffects.None, 0f);
            // The middle strip is drawn first, and its extra 10 rows run past where the bottom cap
            // begins; the bottom cap, drawn afterwards, covers that overrun.
            batch.Draw(CommonGraphics.BoxTop, _location, null, Color.White, 0f, Vector2.Zero, ratio, SpriteEffects.None, 0f);
            float botY = (_location.Y + _size.Y);
            batch.Draw(CommonGraphics.BoxBottom, new Vector2(_location.X, botY - bottom), null, Color.White, 0f, Vector2.Zero, ratio, SpriteEffects.None, 0f);
            
            // Draw Title
            
            Vector2 nameSize = CommonGraphics.TitleFont.MeasureString(_name);
            // The 0.75-scale title is drawn only if it fits within the box height, and it is
            // centred by using half its width as the origin.
            if ((nameSize.Y * 0.75f) < _size.Y)
                batch.DrawString(CommonGraphics.TitleFont, _name, new Vector2(_location.X + (_size.X / 2f), _location.Y), Tint, _rotation, new Vector2(nameSize.X / 2f, 0f), 0.75f, SpriteEffects.None, 0f);
            
            // Draw Bid
            string bidString = "";
            // Negative bids show Pass, 14 to 17 get fixed labels and other positive bids print as
            // numbers; with zero, the waiting text appears only while Tint is SkyBlue or Salmon,
            // and otherwise the string stays empty.
            if (_bid != 0)
            {
                bidString = _bid < 0 ? "Pass" : _bid.ToString();
                if (_bid == 14)
                    bidString = "14 (28)";
                else if (_bid == 15)
                    bidString = "28 (56)";
                else if (_bid == 16)
                    bidString = "56 (112)";
                else if (_bid == 17)
                    bidString = "112 (224)";
            }
            else if (Tint == Color.SkyBlue || Tint == Color.Salmon)
                bidString = "Waiting on bid...";
            Vector2 bidSize = CommonGraphics.GameFont.MeasureString(bidString);
            // Bid text, drawn at double scale 65% of the way down, needs its unscaled height to be
            // under a quarter of the box height; the controls are nested inside this check, so a
            // short box hides them too.
            if (bidSize.Y < (_size.Y * 0.25f))
            {
                batch.DrawString(CommonGraphics.GameFont, bidString, new Vector2(_location.X + (_size.X * 0.5f), (_location.Y + (_size.Y * 0.65f))), Tint, _rotation, new Vector2(bidSize.X / 2f, bidSize.Y / 2f), 2f, SpriteEffects.None, 0f);
            
                if (_drawControls)
                {
                    // Draw HintText
                    Vector2 hintSize = CommonGraphics.GameFont.MeasureString("Select a bid");
                    // The prompt sits at the vertical centre; below it, 65% of the way down, minus
                    // is drawn at a quarter and plus at three quarters of the width, level with
                    // the bid text.
                    batch.DrawString(CommonGraphics.GameFont, "Select a bid", new Vector2(_location.X + (_size.X / 2f), _location.Y + (_size.Y / 2f)), Tint, 0f, new Vector2(hintSize.X / 2f, hintSize.Y / 2f), 2f, SpriteEffects.None, 0f);
                    
                    // Draw Buttons
                    batch.Draw(_minusButton.Texture, new Vector2(_location.X + (_size.X / 4f), _location.Y + (_size.Y * 0.65f)), _minusButton.TextureSource, _minusButton.Tint, 0f, CommonGraphics.ButtonOrigin, _minusButton.Scale, SpriteEffects.None, 0f);
                    batch.Draw(_plusButton.Texture, new Vector2(_location.X + (_size.X / 4f) * 3, _location.Y + (_size.Y * 0.65f)), _plusButton.TextureSource, _plusButton.Tint, 0f, CommonGraphics.ButtonOrigin, _plusButton.Scale, SpriteEffects.None, 0f);
                    // A hint of -1 or lower reads as a pass; this DrawString overload takes no
                    // origin, so the line is centred by subtracting half its measured width.
                    if (Prideza.UI.CommonGraphics.HintMode)
                    {
                        string str = _hint > -1 ?
                                                                string.Format("Recommended bid is {0}", _hint)
                                                            :
                                                                "Pass recommended";
                        Vector2 size = CommonGraphics.GameFont.MeasureString(str);
                        batch.DrawString(CommonGraphics.GameFont, str, new Vector2(_location.X + (_size.X / 2f) - size.X / 2f, _location.Y + (_size.Y * 0.8f)), Color.LightGray);
                    }
                }
            }
        }
    }
}
