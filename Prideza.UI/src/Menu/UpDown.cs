/*
 * Draws a labelled value picker: the label on the left half, then a down button, the current value
 * and an up button across the right half. Increase and Decrease step an int value within SetRange
 * bounds. For any other value type they move through the list given to SetAllowedValues, whose
 * parallel labels are what Draw shows. Setting Location, Scale or Size re-places and resizes the
 * buttons, and setting Value looks up its position in the allowed list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prideza.UI.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI.Menu
{
    public class UpDown<T> : IAnimable
    {
        private Vector2 _location;
        private float _scale;
        private Vector2 _size;
        private float _rotation;
        private Color _tint;
        private Element _upButton;
        private Element _downButton;
        private string _label;
        private T _value;
        /// <summary>
        /// Position of _value in _allowed; used for the shown label and for stepping non-int
        /// values.
        /// </summary>
        private int _valueIndex;
        private List<T> _allowed;
        /// <summary>
        /// Display strings matched to _allowed by index.
        /// </summary>
        private List<string> _valueLabels;
        private bool _highlight;
        private bool _active;
        /// <summary>
        /// Bounds for int values; both stay 0 until SetRange is called, so an int cannot step
        /// before that.
        /// </summary>
        private int _minimum;
        private int _maximum;

        private SpriteFont _font;

        public Vector2 Location
        {
            get { return _location; }
            set
            {
                _location = value;
                AdjustButtons();
            }
        }

        public float Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                // Scale sets a square size, so 40 makes Size (40, 40).
                _size.X = value;
                _size.Y = value;
                AdjustButtons();
            }
        }

        public Vector2 Size
        {
            get { return _size; }
            set
            {
                _size = value;
                // Location, Size and Scale each place the buttons again.
                AdjustButtons();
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
            set { _tint = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SetValueIndex();
            }
        }

        public bool Highlight
        {
            get { return _highlight; }
            set { _highlight = value; }
        }

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public UpDown(string label, T value, SpriteFont font)
        {
            _label = label;
            _value = value;
            _font = font;
            _downButton = new Element(CommonGraphics.ButtonSheet, new Rectangle(0, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y));
            _downButton.Tint = Color.LightGray;
            _upButton = new Element(CommonGraphics.ButtonSheet, new Rectangle(200, 0, (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y));
            _upButton.Tint = Color.LightGray;
        }

        public void Draw(SpriteBatch batch)
        {
            Vector2 measure = _font.MeasureString(_label);
            // Text is scaled so its line height equals Size.Y.
            float labelScale = Size.Y / measure.Y;
            // The origin is the text centre and x adds half the scaled width, so the label's left
            // edge sits at Location.X; it is white when highlighted.
            batch.DrawString(_font, _label, new Vector2(Location.X + (measure.X / 2 * labelScale), Location.Y), _highlight ? Color.White : Color.SteelBlue, 0, new Vector2(measure.X / 2, measure.Y / 2), labelScale, SpriteEffects.None, 0);
            _downButton.Draw(batch);
            // Checks the runtime type: ints print as numbers, and any other type needs
            // SetAllowedValues to have supplied labels.
            string val = _value.GetType() == typeof(int) ? _value.ToString() : _valueLabels[_valueIndex];
            measure = _font.MeasureString(val);
            // The value is centred at three quarters of the width, between the two buttons.
            batch.DrawString(_font, val, new Vector2(Location.X + (Size.X * 0.75f), Location.Y), _active ? Color.White : Color.SteelBlue, 0, new Vector2(measure.X / 2, measure.Y / 2), labelScale, SpriteEffects.None, 0);
            _upButton.Draw(batch);
        }

        protected void AdjustButtons()
        {
            if (_upButton != null)
            {
                // Each button is scaled so its height equals Size.Y.
                _upButton.Scale = Size.Y / CommonGraphics.ButtonMetrics.Y;
                // Size (400, 30) with 100×50 button metrics gives scale 0.6 and a 60-wide button,
                // so the up button goes at Location.X + 370 and the down button at Location.X +
                // 230, on either side of the value at +300.
                _upButton.Location = new Vector2(_location.X + Size.X - (CommonGraphics.ButtonMetrics.X * _upButton.Scale) / 2, _location.Y);
            }

            if (_downButton != null)
            {
                _downButton.Scale = Size.Y / CommonGraphics.ButtonMetrics.Y;
                _downButton.Location = new Vector2(Location.X + (Size.X / 2) + ((CommonGraphics.ButtonMetrics.X * _downButton.Scale) / 2), _location.Y);
            }
        }

        public void Increase()
        {
            // Int values stop at _maximum; a value already there stays put.
            if (_value.GetType() == typeof(int))
            {
                int val = ((int)(object)_value);
                if (val < _maximum)
                {
                    val++;
                    _value = (T)(object)val;
                }
            }
            else
            {
                // List values stop at the last entry; _value is set directly rather than through
                // Value because the index is already known.
                if (_valueIndex < _allowed.Count - 1)
                {
                    _valueIndex++;
                    _value = _allowed[_valueIndex];
                }
            }
        }

        public void Decrease()
        {
            if (_value.GetType() == typeof(int))
            {
                int val = ((int)(object)_value);
                if (val > _minimum)
                {
                    val--;
                    _value = (T)(object)val;
                }
            }
            else
            {
                if (_valueIndex > 0)
                {
                    _valueIndex--;
                    _value = _allowed[_valueIndex];
                }
            }
        }

        /// <summary>
        /// Values and labels are read in parallel by index, so they need the same order and length.
        /// </summary>
        public void SetAllowedValues(List<T> values, List<string> labels)
        {
            _allowed = values;
            _valueLabels = labels;
            SetValueIndex();
        }

        protected void SetValueIndex()
        {
            if (_allowed != null)
            {
                // Uses default equality; if the value is absent, _valueIndex keeps its previous
                // position, and with duplicates the first match wins.
                if (_allowed.Contains(_value))
                {
                    _valueIndex = _allowed.IndexOf(_value);
                }
            }
        }

        public void SetRange(int minimum, int maximum)
        {
            _minimum = minimum;
            _maximum = maximum;
        }
    }
}
