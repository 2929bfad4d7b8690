/*
 * Animates an IAnimable target linearly from its state at construction: each step sets location,
 * size and rotation from the stored originals plus the fraction elapsed over speed, and raises the
 * finished event when that fraction reaches one.
 */
using Microsoft.Xna.Framework;

namespace Prideza.UI.Animation
{
	public class BasicEffect : Effect
	{
		private Vector2 _originalCoord;
		private Vector2 _moveBy;
		private Vector2 _originalScale;
		private Vector2 _scaleBy;
		private float _originalRotation;
		private float _rotateBy;

		public BasicEffect(IAnimable target, int speed, Vector2 moveBy, float scaleBy, float rotateBy): this(target, speed, moveBy, Vector2.One, rotateBy)
		{
			if (scaleBy > 0)
			{
				// A factor of zero or less keeps the (0,0) set by the chained constructor, meaning
				// no scaling; a factor of 2 stores 1, so size doubles by the end.
				_scaleBy = new Vector2(scaleBy-1, scaleBy-1);
			}
		}

		public BasicEffect(IAnimable target, int speed, Vector2 moveBy, Vector2 scaleBy, float rotateBy):
			base(target, speed)
		{	
			_originalCoord = target.Location;
			_moveBy = moveBy;

			_originalScale = target.Size;
			_scaleBy = new Vector2(scaleBy.X-1, scaleBy.Y-1);

			_originalRotation = target.Rotation;
			_rotateBy = rotateBy;
		}

		public override void StepAnimation (int amountToStep)
		{
			base.StepAnimation (amountToStep);

			_target.Location = new Vector2 (_originalCoord.X + _moveBy.X * _elapsed / _speed,
				_originalCoord.Y + _moveBy.Y * _elapsed / _speed);

			_target.Size = new Vector2 (_originalScale.X * (1 + _scaleBy.X * _elapsed / _speed),
				_originalScale.Y * (1 + _scaleBy.Y * _elapsed / _speed));

			_target.Rotation = _originalRotation + _rotateBy * _elapsed / _speed;


			if (_elapsed == _speed)
				OnEffectFinished (new EffectFinishedEventArgs (_target));
		}
	}
}
