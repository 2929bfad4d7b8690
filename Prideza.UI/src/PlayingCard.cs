/*
 * A drawable card that takes its image from a sheet of 13 columns by 5 rows, chosen by its numeric
 * value, and can show a green score hint beside it. Values below 52 fill the first four rows, and
 * 52 and above lie on the fifth. Value 52 without UseValue is drawn as whichever back
 * CommonGraphics.CurrentCardBack selects. The hint text is rebuilt whenever CardValue changes, and
 * it is drawn only when hint mode is on and ShowValue is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.UI.Animation;
namespace Prideza.UI
{
    public class PlayingCard : IAnimable
    {
        private Vector2 _location;
        private float _scale;
        private Vector2 _size;
        private float _rotation;
        private Color _tint;
        private Texture2D _texture;
        private int _cardValue;
        private TextPop _hintPop;
        public Texture2D Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }
        public int CardValue
        {
            get { return _cardValue; }
            set
            {
                _cardValue = value;
                CreateHintPop();
            }
        }
        public bool ShowValue
        {
            get;
            set;
        }
        public bool UseValue
        {
            get;
            set;
        }
        public Vector2 Location
        {
            get { return _location; }
            set { _location = value; }
        }
        public float Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                // Scale sets both axes of _size, which Draw passes as the sprite scale; assigning
                // Size directly allows scaling that differs by axis.
                _size.X = _scale;
                _size.Y = _scale;
            }
        }
        public Vector2 Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }
        public Color Tint
        {
            get { return _tint; }
            set { _tint = value; }
        }
        public PlayingCard(Texture2D texture, int cardValue)
        {
            _texture = texture;
            _cardValue = cardValue;
            Tint = Color.White;
            // The constructor writes the field rather than CardValue, so it builds the hint
            // itself.
            CreateHintPop();
        }
        protected void CreateHintPop()
        {
            _hintPop = null;
            string hint = "";
            // Column 3 (value % 13 == 3) gets +5 in any row, including back values such as 55.
            // Below 52, columns 0, 8, 9 and 12 get +1, and every other value gets no hint.
            if (_cardValue % 13 == 3)
            {
                hint = "+5";
            }
            else if (_cardValue < 52)
            {
                if (_cardValue % 13 == 0 || _cardValue % 13 == 8 || _cardValue % 13 == 9 || _cardValue % 13 == 12)
                {
                    hint = "+1";
                }
            }
            // Cards without a hint keep _hintPop null, which Draw checks before drawing it.
            if (!string.IsNullOrEmpty(hint))
            {
                _hintPop = new TextPop(hint, Color.LimeGreen);
            }
        }
        public void Draw(SpriteBatch batch)
        {
            Rectangle sourceRect;
            sourceRect = new Rectangle();
            // Value 52 is drawn as the current back unless UseValue is set; for example, a
            // CurrentCardBack of 3 draws value 55.
            int displayValue = _cardValue == 52 && !UseValue ? _cardValue + CommonGraphics.CurrentCardBack : _cardValue;
            // The column is value % 13 and the row is value / 13, with cells a thirteenth of the
            // texture wide and a fifth tall; for example, 55 is column 3 of row 4.
            sourceRect.X = (displayValue % 13) * (_texture.Width / 13);
            sourceRect.Y = (displayValue / 13) * (_texture.Height / 5);
            sourceRect.Width = _texture.Width / 13;
            sourceRect.Height = _texture.Height / 5;
            // The origin is the centre of the cell, so Location is the card's centre and rotation
            // turns about it.
            batch.Draw(_texture, Location, sourceRect, Tint, Rotation, new Vector2(sourceRect.Width / 2f, sourceRect.Height / 2f), _size, SpriteEffects.None, 0);
            if (CommonGraphics.HintMode && ShowValue && _hintPop != null)
            {
                // The hint is offset left of and below the centre by fractions of the unscaled
                // cell size, so its offset does not follow _size.
                _hintPop.Location = new Vector2(Location.X - sourceRect.Width * 0.33f, Location.Y + sourceRect.Height * 0.15f);
                _hintPop.Scale = 1.4f;
                _hintPop.Draw(batch, CommonGraphics.GameFont);
            }
        }
    }
}
