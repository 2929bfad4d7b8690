using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Prideza.Engine;
using Prideza.Engine.Match;
using Prideza.Network;
using Prideza.UI;
using Prideza.UI.Animation;
using Prideza.UI.Menu;
using Prideza.UI.Music;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prideza.Tests
{
    /// <summary>
    /// Runs the game itself frame by frame and presses its keys: the keyboard state the game
    /// reads is the list of keys held down that MonoGame keeps.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        private readonly List<Keys> _keysDown;

        // What other threads ask the graphics thread to do; the game's own loop runs it every
        // frame, RunOneFrame does not.
        private static readonly Type _threading = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
        private static readonly MethodInfo _runQueuedActions = _threading.GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        private static readonly Type _openAL = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController");

        public readonly PridezaGame Game;

        public GameHarness(bool trial = true)
        {
            Guide.IsTrialMode = trial;
            // The animation manager is made once per process; each game here needs its own.
            typeof(Manager).GetField("_defaultInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The title menus of earlier games still listen for invitations; only this game's may.
            typeof(NetworkSession).GetField("InviteAccepted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // MonoGame takes the first thread that touched it for the graphics thread; the tests
            // may run on others, each test on one.
            _threading.GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.CurrentManagedThreadId);
            Game = new PridezaGame();
            // Disposing a game shuts the sound system down, and MonoGame may not start it again for
            // the next game of the same process.
            _openAL.GetMethod("EnsureInitialized", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            // One update a frame, so a key held for one frame is one press.
            Game.IsFixedTimeStep = false;
            _keysDown = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Frames(2);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _runQueuedActions.Invoke(null, null);
                Game.RunOneFrame();
            }
        }

        public void Press(Keys key)
        {
            _keysDown.Add(key);
            Frames(1);
            _keysDown.Remove(key);
            Frames(1);
        }

        public T Find<T>() where T : class
        {
            return Game.Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Runs frames, doing the step before each, until the condition holds.
        /// </summary>
        public void Until(Func<bool> condition, int seconds = 20, Action step = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                if (step != null)
                {
                    step();
                }
                Frames(1);
            }
        }

        /// <summary>
        /// Skips the splash, presses Start on the title and returns the main menu.
        /// </summary>
        public TitleMenu ToMainMenu()
        {
            Press(Keys.Enter);
            Until(() => Find<TitleMenu>() != null);
            Press(Keys.Enter);
            return Find<TitleMenu>();
        }

        /// <summary>
        /// Moves the active menu down to the item and confirms it.
        /// </summary>
        public void Choose(string label)
        {
            BasicMenu menu = Game.Components.OfType<BasicMenu>().Last(m => m.Enabled);
            string above = null;
            for (int i = 0; i < 12 && above != menu.ActiveItem.Label; i++)
            {
                above = menu.ActiveItem.Label;
                Press(Keys.Up);
            }
            for (int i = 0; i < 12 && !menu.ActiveItem.Label.StartsWith(label); i++)
            {
                Press(Keys.Down);
            }
            Assert.StartsWith(label, menu.ActiveItem.Label);
            Press(Keys.Space);
        }

        /// <summary>
        /// Create Game from the main menu, with the parameters as they are outside trial.
        /// </summary>
        public Playfield CreateGame()
        {
            Choose("Create Game");
            if (!Guide.IsTrialMode)
            {
                Press(Keys.Space);
                Press(Keys.Space);
            }
            return Find<Playfield>();
        }

        private int _step;

        /// <summary>
        /// One press of a player who tries every key on every card: it bids what the dialog
        /// offers, calls the first suit, buries and plays the first cards the game takes.
        /// </summary>
        public void PlayAnyCard()
        {
            _step++;
            if (_step % 10 == 0)
            {
                for (int i = 0; i < 9; i++)
                {
                    Press(Keys.Left);
                }
            }
            else
            {
                Press(Keys.Space);
                Press(Keys.X);
                Press(Keys.Right);
            }
        }

        public static object Get(object target, string field)
        {
            Type type = target.GetType();
            FieldInfo info = null;
            while (info == null && type != null)
            {
                info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                type = type.BaseType;
            }
            return info.GetValue(target);
        }

        public void Dispose()
        {
            Parameters.Partner = Parameters.Opponent1 = Parameters.Opponent2 = SeatPrivacy.AI;
            SessionManager.EndSession();
            // A song still loading would reach the sound system of the next game.
            MusicManager music = Find<MusicManager>();
            if (music != null)
            {
                BackgroundWorker loader = (BackgroundWorker)Get(music, "_loader");
                Until(() => !loader.IsBusy, 10);
            }
            Game.Dispose();
            Guide.IsTrialMode = true;
        }
    }
}
