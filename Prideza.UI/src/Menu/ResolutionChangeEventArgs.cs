/*
 * Carries a display mode and a full-screen flag, set at construction and exposed read-only, as the
 * data for a resolution change event.
 */
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Prideza.UI.Menu
{
    public class ResolutionChangeEventArgs : EventArgs
    {
        private DisplayMode _newMode;
        public DisplayMode NewMode { get { return _newMode; } }
        private bool _fullScreen;
        public bool FullScreen { get { return _fullScreen; } }

        public ResolutionChangeEventArgs(DisplayMode newMode, bool fullScreen)
        {
            _newMode = newMode;
            _fullScreen = fullScreen;
        }
    }
}
