/*
 * Defines a contract for input sources that raise separate press and release events for nine
 * buttons: four directions, confirm, cancel, pause, X and Y.
 */
using System;

namespace Prideza.Input
{
    public interface IControl
    {
        /// <summary>
        /// Each button has only a Pressed and Released pair with plain EventHandler arguments, so a
        /// subscriber that needs held state must track it from the pair.
        /// </summary>
        event EventHandler UpPressed;
        event EventHandler UpReleased;

        event EventHandler DownPressed;
        event EventHandler DownReleased;

        event EventHandler RightPressed;
        event EventHandler RightReleased;

        event EventHandler LeftPressed;
        event EventHandler LeftReleased;

        event EventHandler ConfirmPressed;
        event EventHandler ConfirmReleased;

        event EventHandler CancelPressed;
        event EventHandler CancelReleased;

        event EventHandler PausePressed;
        event EventHandler PauseReleased;

        event EventHandler XPressed;
        event EventHandler XReleased;

        event EventHandler YPressed;
        event EventHandler YReleased;
    }
}
