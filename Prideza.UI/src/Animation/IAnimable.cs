using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI.Animation {

	/// <summary>
	/// Properties an animation may change on an element.
	/// </summary>
	public interface IAnimable {

		Vector2 Location {
			get;
			set;
		}

		/// <summary>
		/// A float which is the scale of the sprite.
		/// 1 = original size
		/// </summary>
		float Scale {
			get;
			set;
		}

		Vector2 Size {
			get;
			set;
		}

		float Rotation {
			get;
			set;
		}

		Color Tint {
			get;
			set;
		}
	}
}
