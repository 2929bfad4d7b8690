// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Guide (Xbox LIVE's marketplace and
// Guide overlay), which MonoGame lacks. There is no marketplace here: the game is unpaid, so it
// runs in trial mode, and there is no overlay to show.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Prideza.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static bool _isTrialMode = true;

        /// <summary>
        /// True: nothing here can buy the game. Only a test's own call may set it.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return _isTrialMode; }
            internal set { _isTrialMode = value; }
        }

        /// <summary>
        /// There is no Guide overlay, so it is never showing.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }
    }
}
