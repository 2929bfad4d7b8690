/*
 * Carries one flag with a game-over event, set once at construction, telling handlers whether the
 * game ended early.
 */
#region Using Directives

using Microsoft.Xna.Framework;

using System;

#endregion // Using Directives

namespace Prideza.UI
{
    public class GameOverEventArgs : EventArgs
    {
        private bool _earlyExit;

        public bool EarlyExit { get { return _earlyExit; } }

        public GameOverEventArgs( bool earlyExit )
        {
            _earlyExit = earlyExit;
        }
    }
}
