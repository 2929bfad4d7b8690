/*
 * Holds a text label whose location, size and rotation an animation effect can drive, and draws it
 * centered on its location with a one-pixel outline.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prideza.UI.Animation;

namespace Prideza.UI
{
	public class TextPop : IAnimable
	{
		private Vector2 _location;

		public Vector2 Location {
			get {
				return _location;
			}
			set {
				_location = value;
			}
		}

		private float _scale;

		public float Scale {
			get {
				return _scale;
			}
			set {
				_scale = value;
				// Setting Scale writes the same factor into both Size components; setting Size
				// directly leaves Scale unchanged.
				_size.X = _scale;
				_size.Y = _scale;
			}
		}

		/// <summary>
		/// Starts as (0,0) until Scale or Size is set.
		/// </summary>
		private Vector2 _size;

		public Vector2 Size {
			get {
				return _size;
			}
			set {
				_size = value;
			}
		}

		private float _rotation;

		public float Rotation {
			get {
				return _rotation;
			}
			set {
				_rotation = value;
			}
		}

		private Color _tint;

		public Color Tint {
			get {
				return _tint;
			}
			set {
				_tint = value;
			}
		}

		private string _text;

		public string Text {
			get {
				return _text;
			}
			set {
				_text = value;
			}
		}

		public TextPop ()
		{
		}

		public TextPop (string text)
		{
			_text = text;
		}

		public TextPop (string text, Color tint): this(text)
		{
			Tint = tint;
		}

		public void Draw (SpriteBatch _spriteBatch, SpriteFont _textFont)
		{
			var textsize = _textFont.MeasureString(_text);
			// Centering the origin makes rotation and scaling pivot around the middle of the text
			// rather than its top-left corner.
			var origin = new Vector2(textsize.X/2, textsize.Y/2);
			// The outline is black if any colour channel exceeds 127 and white otherwise, keeping
			// the tint's alpha; for example, a tint of (200, 40, 40) gets a black outline.
			Color outlineColor = _tint.R > 127 ||_tint.G > 127 ||_tint.B > 127 ? new Color(0,0,0, (int)_tint.A) : new Color(255,255,255, (int)_tint.A);

			//Outline
			_spriteBatch.DrawString (_textFont, _text, new Vector2 (_location.X + 1, _location.Y), outlineColor, 
				_rotation, origin, _size, SpriteEffects.None, 0);

			_spriteBatch.DrawString (_textFont, _text, new Vector2 (_location.X -1, _location.Y), outlineColor, 
				_rotation, origin, _size, SpriteEffects.None, 0);

			_spriteBatch.DrawString (_textFont, _text, new Vector2 (_location.X, _location.Y + 1), outlineColor, 
				_rotation, origin, _size, SpriteEffects.None, 0);

			_spriteBatch.DrawString (_textFont, _text, new Vector2 (_location.X, _location.Y - 1), outlineColor, 
				_rotation, origin, _size, SpriteEffects.None, 0);

			//Text
			_spriteBatch.DrawString (_textFont, _text, _location, _tint, _rotation, origin, _size, SpriteEffects.None, 0);
		}
	}
}
