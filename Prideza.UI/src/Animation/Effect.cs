#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Prideza.UI.Animation
{
    /// <summary>
    /// Represents an effect that changes a target over a given amount of time.
    /// </summary>
    public class Effect
    {   
        /// <summary>
        /// Starts as Running. It changes only through OnEffectFinished or Cancel.
        /// </summary>
        public AnimationState State { get { return _state; } }

        /// <summary>
        /// Determines what this effect is changing.
        /// </summary>
        protected IAnimable _target;

        /// <summary>
        /// Determines how fast the movement is.
        /// </summary>
        protected int _speed;

        /// <summary>
        /// Determines how far the motion has gone.
        /// 
        /// </summary>
        protected int _elapsed;

        /// <summary>
        /// Current state of this effect.
        /// </summary>
        private AnimationState _state;

        public Effect(IAnimable target, int speed)
        {
            _target = target;
            _speed = speed;
            _state = AnimationState.Running;
        }

        /// <summary>
        /// Increments the amount of time this effect has been running.
        /// </summary>
        /// <param name="amountToStep">Number of milliseconds to update the effect.</param>
        public virtual void StepAnimation(int amountToStep)
        {
            // Clamps so that _elapsed never passes _speed. For example, with speed 500, elapsed
            // 450 and a step of 100, it adds 50 and ends at 500. Reaching the end does not finish
            // the effect; subclasses must call OnEffectFinished.
            _elapsed += (_elapsed + amountToStep) < _speed ?
                amountToStep : (_speed - _elapsed);
        }

        public event EventHandler<EffectFinishedEventArgs> EffectFinished;
        /// <summary>
        /// Lets the caller know that this there is no more motion left in this effect.
        /// </summary>
        protected void OnEffectFinished(EffectFinishedEventArgs e)
        {
            // The state is set before the event fires, so handlers already see Finished.
            _state = AnimationState.Finished;
            if (EffectFinished != null)
                EffectFinished(this, e);
        }

        /// <summary>
        /// Marks this effect as canceled.
        /// </summary>
        public virtual void Cancel()
        {
            // Cancelling only sets the state. It raises no EffectFinished.
            _state = AnimationState.Canceled;
            return;
        }
    }
}
