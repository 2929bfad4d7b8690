/*
 * Defines a two-value enum for whether a control is pressed or released.
 */
namespace Prideza.Input
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    public enum ControlState
    {
        /// <summary>
        /// Pressed is zero, so default(ControlState) is Pressed; Released is one.
        /// </summary>
        Pressed = 0,
        Released
    }
}
