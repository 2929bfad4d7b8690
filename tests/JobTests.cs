using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Prideza.Engine;
using Prideza.Engine.Match;
using Prideza.Network;
using Prideza.Network.HostMessages;
using Prideza.Network.PlayerMessages;
using Prideza.UI.Music;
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
                Playfield playfield = h.CreateGame();
                Assert.NotNull(playfield);
                Assert.False(title.Enabled);
                Parameters.WinPoint = 1;

                h.Until(() => (bool)GameHarness.Get(playfield, "_gameOver"), 400, h.PlayAnyCard);
                h.Press(Keys.Space);
                Assert.Null(h.Find<Playfield>());
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void GameParametersCommitOnOkAndStartTheGameAndCancelReturns()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                TitleMenu title = h.ToMainMenu();
                h.Choose("Create Game");
                h.Press(Keys.Escape);
                Assert.Null(h.Find<GameParameters>());
                Assert.True(title.Enabled);

                h.Choose("Create Game");
                h.Press(Keys.Right);
                h.Press(Keys.Down);
                h.Press(Keys.Down);
                h.Press(Keys.Left);
                h.Press(Keys.Down);
                h.Press(Keys.Down);
                h.Press(Keys.Left);
                Assert.Equal(62, Parameters.WinPoint);
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Assert.Equal(63, Parameters.WinPoint);
                Assert.Equal(7, Parameters.ForceBid);
                Assert.Equal(6, Parameters.LowBid);
                Assert.Equal(SeatPrivacy.Private, Parameters.Partner);
                Assert.Equal(SeatPrivacy.AI, Parameters.Opponent1);
                Assert.Null(h.Find<GameParameters>());
                Assert.NotNull(h.Find<Playfield>());
                Assert.False(SessionManager.Active);
            }
        }

        [Fact]
        public void PauseResumesTogglesHintsAndLeavesTheGame()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                TitleMenu title = h.ToMainMenu();
                Assert.NotNull(h.CreateGame());
                h.Press(Keys.Enter);
                Assert.NotNull(h.Find<Pause>());
                h.Choose("Change Deck");
                Assert.NotNull(h.Find<DeckOptions>());
                h.Press(Keys.Escape);
                Assert.Null(h.Find<DeckOptions>());
                bool hints = CommonGraphics.HintMode;
                h.Choose("Hint Mode");
                Assert.NotEqual(hints, CommonGraphics.HintMode);
                h.Choose("Resume");
                Assert.Null(h.Find<Pause>());

                h.Press(Keys.Enter);
                h.Choose("Leave Game");
                Assert.Null(h.Find<Pause>());
                Assert.Null(h.Find<Playfield>());
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void OptionsSetTheVolumesTheDeckAndThePlaymat()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                TitleMenu title = h.ToMainMenu();
                h.Choose("Options");
                h.Choose("Sound");
                h.Press(Keys.Left);
                Assert.Equal(0.99f, CommonSounds.FXVolume, 3);
                h.Press(Keys.Down);
                h.Press(Keys.Left);
                h.Press(Keys.Left);
                Assert.Equal(0.98f, CommonSounds.MusicVolume, 3);
                h.Press(Keys.Escape);
                Assert.Null(h.Find<SoundMenu>());

                h.Choose("Select Deck");
                h.Press(Keys.Right);
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Assert.Equal(1, CommonGraphics.CurrentCardBack);
                Assert.Null(h.Find<DeckOptions>());

                h.Choose("Select Background");
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Assert.NotNull(CommonGraphics.PlaymatTexture);
                Assert.Null(h.Find<PlaymatOptions>());

                h.Choose("Return");
                Assert.Null(h.Find<OptionMenu>());
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void TheManualTurnsItsPagesAndCloses()
        {
            using (GameHarness h = new GameHarness())
            {
                TitleMenu title = h.ToMainMenu();
                h.Choose("How to Play");
                Manual manual = h.Find<Manual>();
                Assert.Equal(2, ((System.Collections.IList)GameHarness.Get(manual, "_pages")).Count);
                h.Press(Keys.Right);
                Assert.Equal(1, GameHarness.Get(manual, "_currentPage"));
                h.Press(Keys.Left);
                Assert.Equal(0, GameHarness.Get(manual, "_currentPage"));
                h.Press(Keys.Escape);
                Assert.Null(h.Find<Manual>());
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void HintModeFromTheTitleSuggestsTheLocalSeatsCard()
        {
            using (GameHarness h = new GameHarness())
            {
                TitleMenu title = h.ToMainMenu();
                h.Choose("Hint Mode");
                Assert.True(CommonGraphics.HintMode);
                Assert.Equal("Hint Mode: On", title.ActiveItem.Label);
                Playfield playfield = h.CreateGame();
                h.Until(() => GameHarness.Get(playfield, "suggestion") != null, 300, h.PlayAnyCard);
            }
        }

        [Fact]
        public void CreditsShowAndReturn()
        {
            using (GameHarness h = new GameHarness())
            {
                TitleMenu title = h.ToMainMenu();
                h.Choose("Credits");
                Assert.NotNull(h.Find<CreditDisplay>());
                Assert.False(title.Enabled);
                h.Press(Keys.Escape);
                Assert.Null(h.Find<CreditDisplay>());
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void QuitSaysGoodbyeInTrialAndExitsAtOnceOtherwise()
        {
            foreach (bool trial in new[] { true, false })
            {
                using (GameHarness h = new GameHarness(trial))
                {
                    bool exiting = false;
                    h.Game.Exiting += (sender, e) => exiting = true;
                    h.ToMainMenu();
                    h.Choose("Quit");
                    Assert.Null(h.Find<TitleMenu>());
                    Assert.Equal(trial, h.Find<TrialBump>() != null);
                    if (trial)
                    {
                        Assert.False(exiting);
                        h.Press(Keys.Space);
                        h.Until(() => exiting, 10);
                    }
                    Assert.True(exiting);
                }
            }
        }

        [Fact]
        public void MusicPlaysTheSongsOfTheListAtTheMusicVolume()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                MusicManager music = h.Find<MusicManager>();
                h.Until(() => MediaPlayer.State == MediaState.Playing && GameHarness.Get(music, "_nextSong") != null);
                CommonSounds.MusicVolume = 0.5f;
                h.Frames(2);
                Assert.InRange(MediaPlayer.Volume, 0f, 0.5f);
                Song current = (Song)GameHarness.Get(music, "_currentSong");
                Song next = (Song)GameHarness.Get(music, "_nextSong");
                Assert.NotEqual(current.Name, next.Name);
            }
        }

        private static void Send(NetworkSession host, Message message, NetworkGamer to)
        {
            if (to == null)
                host.LocalGamers[0].SendData(message.PrepareForTransport(), SendDataOptions.Reliable);
            else
                host.LocalGamers[0].SendData(message.PrepareForTransport(), SendDataOptions.Reliable, to);
        }

        [Fact]
        public void JoinGameHostsALobbyPlaysWithAGuestWhoseSeatTheAITakesAndLeaves()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                SignedInGamer.SignIn(PlayerIndex.One);
                TitleMenu title = h.ToMainMenu();
                Parameters.Partner = SeatPrivacy.Public;
                h.Choose("Join Game");
                GameLobby lobby = h.Find<GameLobby>();
                Assert.True(SessionManager.Session.IsHost);
                NetworkSession guest = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1)[0]);
                h.Frames(2);
                Assert.Equal(2, SessionManager.Session.RemoteGamers[0].Tag);
                guest.LocalGamers[0].IsReady = true;
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Playfield playfield = h.Find<Playfield>();
                Assert.NotNull(playfield);
                Assert.False(lobby.Enabled);
                guest.Dispose();

                Parameters.WinPoint = 1;
                h.Until(() => (bool)GameHarness.Get(playfield, "_gameOver"), 400, h.PlayAnyCard);
                h.Press(Keys.Space);
                Assert.Null(h.Find<Playfield>());
                Assert.True(lobby.Enabled);
                Assert.Equal(NetworkSessionState.Lobby, SessionManager.Session.SessionState);

                h.Press(Keys.Escape);
                Assert.False(SessionManager.Active);
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void JoinGameJoinsAHostPlaysItsSeatAndSeesTheHostLost()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                SignedInGamer.SignIn(PlayerIndex.One);
                TitleMenu title = h.ToMainMenu();
                NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2, 0);
                h.Choose("Join Game");
                Assert.False(SessionManager.Session.IsHost);
                h.Frames(1);
                host.Update();
                NetworkGamer guest = host.RemoteGamers[0];
                Send(host, new HostRegisterMessage(host.LocalGamers[0].Id, Guid.Empty, 0, "Player"), null);
                Send(host, new HostRegisterMessage(guest.Id, Guid.Empty, 1, "Player"), null);
                h.Frames(1);
                Assert.Equal(1, SessionManager.Session.LocalGamers[0].Tag);
                h.Press(Keys.Space);
                host.Update();
                Assert.True(guest.IsReady);
                host.LocalGamers[0].IsReady = true;
                host.StartGame();
                h.Frames(1);
                Playfield playfield = h.Find<Playfield>();
                Assert.NotNull(playfield);

                Guid[] ids = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
                for (int seat = 0; seat < 4; seat++)
                {
                    Send(host, new HostRegisterMessage(0, ids[seat], seat, "Seat" + seat), guest);
                }
                Send(host, new HostDeckMessage(ids[0], Enumerable.Range(0, 52).ToArray()), guest);
                Send(host, new HostDealMessage(ids[1], Enumerable.Range(0, 9).ToList()), guest);
                Send(host, new HostBidRequestMessage(ids[1], 7, true), guest);
                h.Until(() => h.Find<BidSuitDialog>() != null);
                h.Frames(10);
                h.Press(Keys.Right);
                h.Press(Keys.Space);
                host.Update();
                Message answer = null;
                while (!(answer is PlayerBidMessage))
                {
                    NetworkGamer sender;
                    byte[] data = new byte[4096];
                    int length = host.LocalGamers[0].ReceiveData(data, out sender);
                    answer = Message.ParseData(data.Take(length).ToArray());
                }
                PlayerBidMessage bid = (PlayerBidMessage)answer;
                Assert.Equal(ids[1], bid.Id);
                Assert.Equal(7, bid.Bid);

                host.Dispose();
                h.Until(() => (bool)GameHarness.Get(playfield, "_abandoned"));
                h.Press(Keys.Space);
                Assert.Null(h.Find<Playfield>());
                Assert.False(SessionManager.Active);
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void AnAcceptedInvitationJoinsTheHostsLobby()
        {
            using (GameHarness h = new GameHarness(trial: false))
            {
                SignedInGamer.SignIn(PlayerIndex.One);
                TitleMenu title = h.ToMainMenu();
                using (NetworkSession host = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 4, 0))
                {
                    NetworkSession.AcceptInvitation(host);
                    Assert.NotNull(h.Find<GameLobby>());
                    Assert.False(title.Enabled);
                    Assert.True(SessionManager.Active);
                    host.Update();
                    Assert.Single(host.RemoteGamers);
                }
            }
        }
    }
}
