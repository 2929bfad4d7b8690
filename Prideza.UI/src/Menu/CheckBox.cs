/*
 * A labelled three-state check box. It draws its label scaled to the box height, with a mark
 * sprite from the shared button sheet near its right edge. Setting Scale or Size resizes and
 * repositions the mark through AdjustCheck. Setting Checked swaps the mark's source rectangle
 * through ChangeMark. Tint is passed on to the mark, but setting Location does not move it, so
 * Location should be set before Size or Scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Prideza.UI.Menu
{
    public class CheckBox : Prideza.UI.Animation.IAnimable
    {
        private Vector2 _location;
        private float _scale;
        private Vector2 _size;
        private float _rotation;
        private Color _tint;
        private Element _check;
        private string _label;
        private bool? _checked;
        private SpriteFont _font;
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
                // Scale sets both size components to the same value, giving a box that is Scale by
                // Scale.
                _size.X = value;
                _size.Y = value;
                AdjustCheck();
            }
        }
        public Vector2 Size
        {
            get { return _size; }
            set
            {
                _size = value;
                AdjustCheck();
            }
        }
        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }
        public Color Tint
        {
            get { return _tint; }
            set
            {
                _tint = value;
                if (_check != null)
                {
                    _check.Tint = _tint;
                }
            }
        }
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
            }
        }
        public bool? Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                ChangeMark();
            }
        }
        public CheckBox(string label, SpriteFont font)
        {
            _checked = null;
            _label = label;
            _font = font;
            _tint = Color.White;
            // The starting source at X 800 is the same one ChangeMark picks for null, so the mark
            // matches the initial unchecked-and-unset state. Size is still zero at this point, so
            // Size or Scale must be set before the mark is sized and placed.
            _check = new Element(CommonGraphics.ButtonSheet, new Rectangle(800, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y));
            _check.Tint = Color.White;
        }
        protected void AdjustCheck()
        {
            if (_check != null)
            {
                // The mark is scaled so that its height matches Size.Y. For example, if Size.Y is
                // 50 and ButtonMetrics.Y is 200, the scale is 0.25.
                _check.Scale = (Size.Y / CommonGraphics.ButtonMetrics.Y);
                // X is the right edge (Location.X + Size.X) moved left by half the scaled button
                // width. For example, with Location.X 100, Size.X 300, a button width of 200 and a
                // scale of 0.25, X is 400 - 25 = 375.
                _check.Location = new Vector2(Location.X + Size.X - (CommonGraphics.ButtonMetrics.X * _check.Scale / 2f), Location.Y);
            }
        }
        protected void ChangeMark()
        {
            // Each state picks a different column of the sheet's top row, each cell ButtonMetrics
            // in size: null picks X 800, true picks X 600 and false picks X 400.
            if (_checked != null)
            {
                if (_checked.Value)
                {
                    _check.TextureSource = new Rectangle(600, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y);
                }
                else
                {
                    _check.TextureSource = new Rectangle(400, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y);
                }
            }
            else
            {
                _check.TextureSource = new Rectangle(800, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y);
            }
        }
        public void Draw(SpriteBatch batch)
        {
            Vector2 stringSize = _font.MeasureString(_label);
            // The label is scaled so its measured height fills Size.Y; for example, a 25-pixel
            // line height and a Size.Y of 50 give a scale of 2.
            float scale = Size.Y / stringSize.Y;
            // The origin is the centre of the text. X is shifted right by half the scaled width,
            // so the label's left edge sits at Location.X, and the text is centred vertically on
            // Location.Y.
            batch.DrawString(_font, _label, new Vector2(Location.X + stringSize.X / 2f * scale, Location.Y), Tint, 0f, new Vector2(stringSize.X / 2f, stringSize.Y / 2f), scale, SpriteEffects.None, 0);
            _check.Draw(batch);
        }
    }
}
