/*
 * Fades a target's tint in a straight line from its colour at construction toward a chosen colour,
 * paced by the base Effect's elapsed and speed values, and raises the finished event once elapsed
 * equals speed.
 */
using Microsoft.Xna.Framework;

namespace Prideza.UI.Animation
{
    public class FadeEffect : Effect
    {
        Color _fadeTo;
        Color _original;

        public FadeEffect(IAnimable target, int speed, Color fadeTo)
            : base(target, speed)
        {
            this._original = target.Tint;
            this._fadeTo = fadeTo;
        }

        public override void StepAnimation(int amountToStep)
        {
            base.StepAnimation(amountToStep);

            // Integer interpolation per channel: red going from 200 to 100, with 125 of 250
            // elapsed, gives 200 - 100*125/250 = 150.
            _target.Tint = new Color(
                _original.R - ((_original.R - _fadeTo.R) * _elapsed / _speed),
                _original.G - ((_original.G - _fadeTo.G) * _elapsed / _speed),
                _original.B - ((_original.B - _fadeTo.B) * _elapsed / _speed),
                _original.A - ((_original.A - _fadeTo.A) * _elapsed / _speed)
                );


            if (_elapsed == _speed)
                OnEffectFinished(new EffectFinishedEventArgs(_target));
        }
    }
}
