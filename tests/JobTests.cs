using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Prideza.Engine.Match;
using Prideza.UI;
using Prideza.UI.Menu;
using Xunit;

namespace Prideza.Tests
{
    /// <summary>
    /// One test a job of the game, run as a player runs it, with the keys.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheSplashThenTheTitleAndStartSignsInToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                Assert.NotNull(h.Find<Splash>());
                h.Press(Keys.Enter);
                h.Until(() => h.Find<TitleMenu>() != null);
                Assert.Null(h.Find<Splash>());
                TitleMenu title = h.Find<TitleMenu>();
                Assert.False((bool)GameHarness.Get(title, "_started"));
                Assert.NotNull(h.Find<CardBackground>());

                h.Press(Keys.Enter);
                Assert.True((bool)GameHarness.Get(title, "_started"));
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.Equal("Create Game", title.ActiveItem.Label);
            }
        }

        [Fact]
        public void LocalGamePlaysToTheWinPointAndReturnsToTheTitle()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                TitleMenu title = h.ToMainMenu();
                h.Choose("Create Game");
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Playfield playfield = h.Find<Playfield>();
                Assert.NotNull(playfield);
                Assert.False(title.Enabled);
                Parameters.WinPoint = 1;

                h.Until(() => (bool)GameHarness.Get(playfield, "_gameOver"), 400, h.PlayAnyCard);
                h.Press(Keys.Space);
                Assert.Null(h.Find<Playfield>());
                Assert.True(title.Enabled);
            }
        }
    }
}
