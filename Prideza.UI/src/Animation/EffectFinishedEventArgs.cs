/*
 * Event data carrying the animated object whose effect has finished; the object is fixed at
 * construction and can only be read.
 */
using System;
namespace Prideza.UI.Animation
{
    public class EffectFinishedEventArgs : EventArgs
    {
        private IAnimable _effectTarget;
        public IAnimable EffectTarget
        {
            get { return _effectTarget; }
        }
        public EffectFinishedEventArgs(IAnimable effectTarget)
        {
            _effectTarget = effectTarget;
        }
    }
}
