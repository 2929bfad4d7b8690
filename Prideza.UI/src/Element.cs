/*
 * Holds one sprite's texture, optional source region, position, per-axis size, rotation and tint,
 * and draws it with a SpriteBatch so that Location marks the centre of the drawn region. Scale and
 * Size share one backing vector, so whichever was assigned last is the scale used for drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.UI.Animation;

namespace Prideza.UI
{
    /// <summary>
    /// A UI element composed of image data
    /// </summary>
    public class Element : IAnimable
    {
        private Vector2 _location;
        private float _scale;
        private Vector2 _size;
        private float _rotation;
        private Color _tint;
        private Texture2D _texture;
        /// <summary>
        /// Null means the whole texture is drawn and used for the origin; a rectangle limits both
        /// to that region.
        /// </summary>
        private Rectangle? _textureSource;

        #region Properties
        public Texture2D Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }
        public Rectangle? TextureSource
        {
            get { return _textureSource; }
            set { _textureSource = value; }
        }

        public Vector2 Location
        {
            get { return _location; }
            set { _location = value; }
        }
        /// <summary>
        /// Copies one factor onto both axes, e.g. 0.5 gives Size (0.5, 0.5); Scale still returns
        /// this value even if Size is changed later.
        /// </summary>
        public float Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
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
        #endregion

        #region Constructor
        public Element(Texture2D texture)
        {
            _texture = texture;
            _textureSource = null;
        }
        public Element(Texture2D texture, Rectangle source)
            : this(texture)
        {
            _textureSource = source;
        }
        #endregion

        #region Drawing
        public virtual void Draw(SpriteBatch batch)
        {
            if (_texture != null)
            {
                // Integer halves of the texture, e.g. a 65 by 40 texture gives origin (32, 20);
                // rotation turns around this point and Location places it.
                Vector2 origin = new Vector2(_texture.Width / 2, _texture.Height / 2);
                if (_textureSource.HasValue)
                {
                    // A source region supplies its own centre instead, so the region rather than
                    // the whole sheet is centred on Location.
                    origin.X = _textureSource.Value.Width / 2;
                    origin.Y = _textureSource.Value.Height / 2;
                }

                batch.Draw(_texture, _location, _textureSource,
                    _tint, _rotation, origin, _size,
                    SpriteEffects.None, 0.0f);
            }
        }
        #endregion
    }
}
