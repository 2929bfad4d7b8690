/*
 * Drives the game as a player would, with simulated key presses through GameHarness, and checks
 * each step by finding screens by type and reading private fields by reflection. Each test builds
 * its own harness in a using block, so that game is disposed when the test ends. The settings the
 * tests read and write (Parameters, CommonGraphics, CommonSounds, Control) are static, so one
 * test's values can still be there when another begins. The network tests open a second
 * NetworkSession next to the game's own SessionManager session and act as the host or guest on the
 * other end. Some of them send raw host messages through Send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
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
using Prideza.Input;
using Prideza.UI;
using Prideza.UI.Animation;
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
                Splash splash = h.Find<Splash>();
                Assert.NotNull(splash);
                int finished = 0;
                // SplashFinished is counted from here on, so the check after the fades can show it
                // was raised exactly once even though Enter skipped the splash.
                splash.SplashFinished += (sender, e) => finished++;
                h.Press(Keys.Enter);
                h.Until(() => h.Find<TitleMenu>() != null);
                Assert.Null(h.Find<Splash>());
                TitleMenu title = h.Find<TitleMenu>();
                // The title is on screen but not yet started, so the next Enter is the one that
                // starts it.
                Assert.False((bool)GameHarness.Get(title, "_started"));
                Assert.NotNull(h.Find<CardBackground>());

                // This press signs in PlayerIndex.One and leaves "Create Game" as the active item.
                h.Press(Keys.Enter);
                Assert.True((bool)GameHarness.Get(title, "_started"));
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.Equal("Create Game", title.ActiveItem.Label);

                // The fades of the skipped splash screen run out without finishing it again.
                Stopwatch fades = Stopwatch.StartNew();
                // Waits more than seven seconds of wall time so any fades the skipped splash left
                // running can finish and raise its event.
                h.Until(() => fades.Elapsed.TotalSeconds > 7, 10);
                Assert.Equal(1, finished);

                // With the active player cleared, a player is chosen again only by a press.
                Control.ActivePlayer = null;
                // Two frames with no input give the input update a chance to pick a player, and it
                // must not.
                h.Frames(2);
                Assert.Null(Control.ActivePlayer);
                h.Press(Keys.Space);
                // A keyboard Space is credited to PlayerIndex.One.
                Assert.Equal(PlayerIndex.One, Control.ActivePlayer);

                // A caption too wide for its bar breaks at a space into two lines, and one that
                // has no space stays whole.
                Vector2 narrow = new Vector2(50, 100);
                // "Hint Mode" is too wide for a 50-wide bar and breaks at its only space.
                // "Credits" has no space, so it keeps one line.
                Assert.Equal("Hint\nMode", new MenuItem(h.Game.GraphicsDevice, "Hint Mode", Color.Black, Color.White, Vector2.Zero, narrow, null).Label);
                Assert.Equal("Credits", new MenuItem(h.Game.GraphicsDevice, "Credits", Color.Black, Color.White, Vector2.Zero, narrow, null).Label);
            }
        }

        [Fact]
        public void LocalGamePlaysToTheWinPointAndReturnsToTheTitle()
        {
            // A card moved with no scale (zero) keeps its size.
            Element card = new Element(null);
            card.Size = new Vector2(10, 15);
            new BasicEffect(card, 100, new Vector2(5, 5), 0f, 0f).StepAnimation(100);
            Assert.Equal(new Vector2(10, 15), card.Size);

            using (GameHarness h = new GameHarness(trial: false))
            {
                // ToMainMenu returns the title menu, and CreateGame the playfield shown over it,
                // which disables the title.
                TitleMenu title = h.ToMainMenu();
                Playfield playfield = h.CreateGame();
                Assert.NotNull(playfield);
                Assert.False(title.Enabled);
                // Set after the game starts, so the first points any team scores end it.
                Parameters.WinPoint = 1;

                // Waits for the playfield's private _gameOver flag while PlayAnyCard keeps the
                // local seat playing.
                h.Until(() => (bool)GameHarness.Get(playfield, "_gameOver"), 400, h.PlayAnyCard);
                // Space dismisses the finished game, removes the playfield and gives control back
                // to the title.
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
                // Escape cancels the parameters dialog: no game starts and the title is enabled
                // again.
                h.Press(Keys.Escape);
                Assert.Null(h.Find<GameParameters>());
                Assert.True(title.Enabled);

                h.Choose("Create Game");
                // These presses move through the dialog and change several fields. Parameters
                // still reads 62 until the dialog is confirmed.
                h.Press(Keys.Right);
                h.Press(Keys.Down);
                h.Press(Keys.Down);
                h.Press(Keys.Left);
                h.Press(Keys.Down);
                h.Press(Keys.Down);
                h.Press(Keys.Left);
                Assert.Equal(62, Parameters.WinPoint);
                // The two Space presses confirm the dialog and start the game. Only then are the
                // edited values (63, 7, 6, Private, AI) in Parameters.
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Assert.Equal(63, Parameters.WinPoint);
                Assert.Equal(7, Parameters.ForceBid);
                Assert.Equal(6, Parameters.LowBid);
                Assert.Equal(SeatPrivacy.Private, Parameters.Partner);
                Assert.Equal(SeatPrivacy.AI, Parameters.Opponent1);
                Assert.Null(h.Find<GameParameters>());
                Assert.NotNull(h.Find<Playfield>());
                // No network session is active, so the game started here is local.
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
                // Enter during play opens the pause menu over the playfield.
                h.Press(Keys.Enter);
                Assert.NotNull(h.Find<Pause>());
                h.Choose("Change Deck");
                Assert.NotNull(h.Find<DeckOptions>());
                // Escape closes only the deck options and leaves the pause menu open.
                h.Press(Keys.Escape);
                Assert.Null(h.Find<DeckOptions>());
                // The hint flag is compared with its value before the choice, so the check holds
                // whichever way it starts.
                bool hints = CommonGraphics.HintMode;
                h.Choose("Hint Mode");
                Assert.NotEqual(hints, CommonGraphics.HintMode);
                h.Choose("Resume");
                Assert.Null(h.Find<Pause>());

                h.Press(Keys.Enter);
                // Leave Game removes both the pause menu and the playfield and re-enables the
                // title.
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
                // The private _fxVolume control is moved and put back, to check that its up button
                // follows its Location by the same offset.
                UpDown<int> fx = (UpDown<int>)GameHarness.Get(h.Find<SoundMenu>(), "_fxVolume");
                Vector2 at = fx.Location;
                fx.Location = at + new Vector2(0, 100);
                Assert.Equal(at.Y + 100, ((Element)GameHarness.Get(fx, "_upButton")).Location.Y);
                fx.Location = at;
                // One Left press sets FX volume to 0.99. Down moves to the music control, where
                // two Left presses give 0.98. Both are compared to three decimal places.
                h.Press(Keys.Left);
                Assert.Equal(0.99f, CommonSounds.FXVolume, 3);
                h.Press(Keys.Down);
                h.Press(Keys.Left);
                h.Press(Keys.Left);
                Assert.Equal(0.98f, CommonSounds.MusicVolume, 3);
                h.Press(Keys.Escape);
                Assert.Null(h.Find<SoundMenu>());

                h.Choose("Select Deck");
                // Right then two Spaces picks card back 1 and closes the deck options.
                h.Press(Keys.Right);
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Assert.Equal(1, CommonGraphics.CurrentCardBack);
                Assert.Null(h.Find<DeckOptions>());

                h.Choose("Select Background");
                // Two Spaces choose a background, which leaves a playmat texture set and closes
                // the playmat options.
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
                // The manual holds two pages. Right goes to index 1 and Left returns to 0.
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
                // The title item shows the new state as its label.
                Assert.Equal("Hint Mode: On", title.ActiveItem.Label);
                Playfield playfield = h.CreateGame();
                // With hints on, the playfield's private suggestion field is filled once the local
                // seat is asked to play. PlayAnyCard keeps the game moving until then.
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
                // The credits disable the title until Escape closes them.
                Assert.False(title.Enabled);
                h.Press(Keys.Escape);
                Assert.Null(h.Find<CreditDisplay>());
                Assert.True(title.Enabled);
            }
        }

        [Fact]
        public void QuitSaysGoodbyeInTrialAndExitsAtOnceOtherwise()
        {
            // Runs once in trial mode and once in full mode, with a fresh harness each time.
            foreach (bool trial in new[] { true, false })
            {
                using (GameHarness h = new GameHarness(trial))
                {
                    bool exiting = false;
                    // The flag records when the game raises Exiting.
                    h.Game.Exiting += (sender, e) => exiting = true;
                    h.ToMainMenu();
                    h.Choose("Quit");
                    Assert.Null(h.Find<TitleMenu>());
                    // Quit shows the TrialBump screen only in trial mode. In full mode Exiting has
                    // already fired when Choose returns.
                    Assert.Equal(trial, h.Find<TrialBump>() != null);
                    if (trial)
                    {
                        Assert.False(exiting);
                        // In trial mode, exit comes only after Space dismisses the goodbye screen.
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
                // Waits until a song is playing and the manager has already picked the one after
                // it.
                h.Until(() => MediaPlayer.State == MediaState.Playing && GameHarness.Get(music, "_nextSong") != null);
                CommonSounds.MusicVolume = 0.5f;
                h.Frames(2);
                // After two frames the player volume is checked only to lie within 0 to 0.5, not
                // to equal 0.5.
                Assert.InRange(MediaPlayer.Volume, 0f, 0.5f);
                Song current = (Song)GameHarness.Get(music, "_currentSong");
                Song next = (Song)GameHarness.Get(music, "_nextSong");
                Assert.NotEqual(current.Name, next.Name);

                // The private song list is replaced by the current song alone, so the only song
                // LoadNextSong can pick is the one already playing.
                typeof(MusicManager).GetField("_songList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(music, new List<string> { current.Name });
                // LoadNextSong runs on a worker task with two null arguments. The ten-second wait
                // makes a pick that never ends fail the test instead of hanging it.
                Task load = Task.Run(() => typeof(MusicManager).GetMethod("LoadNextSong", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(music, new object[] { null, null }));
                Assert.True(load.Wait(10000), "the next song was never picked");
                // With one song listed, the next song is the current one again.
                Assert.Equal(current.Name, ((Song)GameHarness.Get(music, "_nextSong")).Name);
            }
        }

        /// <summary>
        /// Sends from the host's first local gamer with reliable delivery. A null recipient sends
        /// to the whole session; otherwise the data goes to that one gamer.
        /// </summary>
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
                // Partner set to Public makes Join Game host its own lobby, as the IsHost check
                // shows.
                Parameters.Partner = SeatPrivacy.Public;
                h.Choose("Join Game");
                GameLobby lobby = h.Find<GameLobby>();
                Assert.True(SessionManager.Session.IsHost);
                // The guest joins the first System Link session found, which is the one the game
                // is hosting.
                NetworkSession guest = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1)[0]);
                h.Frames(2);
                // After two frames the host has given the guest Tag 2.
                Assert.Equal(2, SessionManager.Session.RemoteGamers[0].Tag);
                guest.LocalGamers[0].IsReady = true;
                // Once the guest is ready, two Space presses start the game and disable the lobby.
                h.Press(Keys.Space);
                h.Press(Keys.Space);
                Playfield playfield = h.Find<Playfield>();
                Assert.NotNull(playfield);
                Assert.False(lobby.Enabled);
                // The guest leaves mid-game. The game still plays to its end, and afterwards the
                // lobby is back in the Lobby state.
                guest.Dispose();

                Parameters.WinPoint = 1;
                h.Until(() => (bool)GameHarness.Get(playfield, "_gameOver"), 400, h.PlayAnyCard);
                h.Press(Keys.Space);
                Assert.Null(h.Find<Playfield>());
                Assert.True(lobby.Enabled);
                Assert.Equal(NetworkSessionState.Lobby, SessionManager.Session.SessionState);

                // The seat of the guest who left during the game is still shown, so one who joins
                // now finds no seat free.
                NetworkSession late = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1)[0]);
                h.Frames(2);
                Assert.Null(SessionManager.Session.RemoteGamers[0].Tag);
                late.Dispose();
                h.Frames(1);

                // Escape from the lobby ends the session and returns to the title.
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
                // The host is created before Join Game is chosen, so the game finds it and joins
                // as a guest instead of hosting.
                NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2, 0);
                h.Choose("Join Game");
                Assert.False(SessionManager.Session.IsHost);
                h.Frames(1);
                // host.Update is needed for the host to see the guest that joined, and later its
                // ready flag.
                host.Update();
                NetworkGamer guest = host.RemoteGamers[0];
                // Registers the host at seat 0 and the guest at seat 1 for everyone, which gives
                // the game's local gamer Tag 1.
                Send(host, new HostRegisterMessage(host.LocalGamers[0].Id, Guid.Empty, 0, "Player"), null);
                Send(host, new HostRegisterMessage(guest.Id, Guid.Empty, 1, "Player"), null);
                h.Frames(1);
                Assert.Equal(1, SessionManager.Session.LocalGamers[0].Tag);
                h.Press(Keys.Space);
                host.Update();
                Assert.True(guest.IsReady);
                // The host marks itself ready and starts the game, which opens the playfield on
                // the guest.
                host.LocalGamers[0].IsReady = true;
                host.StartGame();
                h.Frames(1);
                Playfield playfield = h.Find<Playfield>();
                Assert.NotNull(playfield);

                // Four new ids are registered to seats 0 to 3, sent only to the guest. ids[1] sits
                // at seat 1, the guest's seat, and receives the deal and the bid request.
                Guid[] ids = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
                for (int seat = 0; seat < 4; seat++)
                {
                    Send(host, new HostRegisterMessage(0, ids[seat], seat, "Seat" + seat), guest);
                }
                Send(host, new HostDeckMessage(ids[0], Enumerable.Range(0, 52).ToArray()), guest);
                Send(host, new HostDealMessage(ids[1], Enumerable.Range(0, 9).ToList()), guest);
                // Asks ids[1] for a bid with a minimum of 7 that may be passed.
                Send(host, new HostBidRequestMessage(ids[1], 7, true), guest);
                h.Until(() => h.Find<BidSuitDialog>() != null);
                // Ten frames pass after the bid dialog appears, then Right and Space answer it.
                h.Frames(10);
                h.Press(Keys.Right);
                h.Press(Keys.Space);
                host.Update();
                Message answer = null;
                // Reads the host's incoming packets until a PlayerBidMessage arrives, skipping any
                // other message. Each packet goes into a 4096-byte buffer and is cut to its length
                // before parsing.
                while (!(answer is PlayerBidMessage))
                {
                    NetworkGamer sender;
                    byte[] data = new byte[4096];
                    int length = host.LocalGamers[0].ReceiveData(data, out sender);
                    answer = Message.ParseData(data.Take(length).ToArray());
                }
                PlayerBidMessage bid = (PlayerBidMessage)answer;
                Assert.Equal(ids[1], bid.Id);
                // The guest answered for its seat's id with a bid of 7.
                Assert.Equal(7, bid.Bid);

                // Disposing the host makes the guest's playfield set its private _abandoned flag.
                // Space then leaves, ending the session.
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
                    // Accepting the invitation opens the lobby over a disabled title and makes a
                    // session active. After an Update the host sees exactly one remote gamer.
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
