/*
 * Runs the multiplayer lobby screen: it hosts or joins a network session through SessionManager,
 * seats gamers into four ready-check boxes, and hands off to a Playfield when the session's game
 * starts. The constructor starts the session and waits for SessionManager.SessionJoined, while
 * session handlers attach only once Initialize has run and a session is active, so
 * AttachSessionEvents is called from both places. On the host, GamerJoined sends the joiner every
 * existing seat, then AssignSeat picks a seat and broadcasts it; each machine applies these
 * HostRegisterMessages in DataReceived, keyed by gamer Id in _gamerMapping. Confirm toggles the
 * local gamer's ready state and can start the game on the host, Cancel unreadies or leaves. When
 * the Playfield reports game over, ReturnToLobby either re-shows the lobby or ends the session and
 * raises LeaveLobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Prideza.Input;
using Prideza.Network;
using Prideza.Network.HostMessages;
using Prideza.Engine;
using Prideza.Engine.Match;
using Prideza.UI.Menu;

namespace Prideza.UI
{
    public class GameLobby : DrawableGameComponent
    {
        private SpriteBatch _spriteBatch;
        private Texture2D _divider;
        /// <summary>
        /// Set at the end of Initialize; until then AttachSessionEvents does nothing, because the
        /// handlers it adds use _readyCheck and _gamerMapping, which Initialize creates.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Maps a NetworkGamer.Id to the CheckBox of that gamer's seat; the seat number is the
        /// box's index in _readyCheck. A gamer with no entry has no seat.
        /// </summary>
        private Dictionary<byte, CheckBox> _gamerMapping;
        /// <summary>
        /// Set by SessionEnded and not cleared here; while true, Draw shows only the title, the
        /// lost-host message and the Leave Lobby item.
        /// </summary>
        private bool hostLost;

        private Element _title;

        private TextPop _label;
        private TextPop _subTitle1;
        private TextPop _subTitle2;
        /// <summary>
        /// Seat boxes in seat order 0 to 3. Checked null means empty, false means seated but not
        /// ready, true means ready. Initialize lays out seats 0 and 2 under Team 1 and seats 1 and
        /// 3 under Team 2.
        /// </summary>
        private List<CheckBox> _readyCheck;

        private MenuItem _startGame;
        private MenuItem _leaveLobby;

        //Control Hints
        private Element _aButton;
        /// <summary>
        /// Suffix NR is drawn while the local gamer is not ready, R while ready, S when the host is
        /// ready and everyone is ready.
        /// </summary>
        private TextPop _aLabelNR;
        private TextPop _aLabelR;
        private TextPop _aLabelS;

        private Element _bButton;
        private TextPop _bLabelNR;
        private TextPop _bLabelR;

        private TextPop _searchPop;
        
        /// <summary>
        /// Layout width: the render width, or on viewports no wider than 4:3 a 4:3-wide region
        /// whose horizontal offset is computed in Initialize.
        /// </summary>
        private int width;

        /// <summary>
        /// Starts no session and does not subscribe to SessionJoined, so session events attach only
        /// if a session is already active when Initialize runs.
        /// </summary>
        public GameLobby(Game game)
            : base(game)
        {
            
        }

        public GameLobby(Game game, bool host)
            : base(game)
        {
            // SystemLink is the fallback; PlayerMatch is chosen only when the active player is
            // signed in and allowed online sessions.
            NetworkSessionType sessionType = NetworkSessionType.SystemLink;
            if (Gamer.SignedInGamers[Control.ActivePlayer.Value] != null && 
                Gamer.SignedInGamers[Control.ActivePlayer.Value].Privileges.AllowOnlineSessions)
                sessionType = NetworkSessionType.PlayerMatch;

            // The join handler is in place before any session is started, so it is subscribed
            // whenever the join is raised.
            SessionManager.SessionJoined += SessionJoined;

            if (host)
            {
                SessionManager.StartHost(game, sessionType,
                    Engine.Match.Parameters.Seats, Engine.Match.Parameters.PrivateSeats);
            }
            else
            {
                // A guest that finds no session becomes the host instead, with the same seat
                // parameters.
                try
                {
                    SessionManager.StartGuest(game, sessionType);
                }
                catch (SessionNotFoundException)
                {
                    SessionManager.StartHost(game, sessionType,
                        Engine.Match.Parameters.Seats, Engine.Match.Parameters.PrivateSeats);
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per lobby. If Initialize has not run yet,
        /// AttachSessionEvents skips here and Initialize attaches the handlers later.
        /// </summary>
        protected void SessionJoined(object sender, EventArgs e)
        {
            SessionManager.SessionJoined -= SessionJoined;
            AttachSessionEvents();
        } 

        #region Network Session

        protected void AttachSessionEvents()
        {
            // Both conditions are needed because SessionJoined and Initialize can happen in either
            // order; the call that comes second finds both true.
            if (_initialized && SessionManager.Active)
            {
                SessionManager.Session.GamerJoined += GamerJoined;
                SessionManager.Session.GamerLeft += GamerLeft;

                SessionManager.Session.GameStarted += GameStarted;
                SessionManager.Session.GameEnded += GameEnded;
                SessionManager.Session.SessionEnded += SessionEnded;

                // DataReceived belongs to SessionManager rather than the session, so it is handled
                // outside the session's own events.
                SessionManager.DataReceived += DataReceived;
            }
        }

        /// <summary>
        /// Removes every handler AttachSessionEvents adds; the session's own events are skipped
        /// when there is no session, and removing a handler that was never added has no effect.
        /// </summary>
        protected void DetachSessionEvents()
        {
            if (SessionManager.Session != null)
            {
                SessionManager.Session.GamerJoined -= GamerJoined;
                SessionManager.Session.GamerLeft -= GamerLeft;

                SessionManager.Session.GameStarted -= GameStarted;
                SessionManager.Session.GameEnded -= GameEnded;
                SessionManager.Session.SessionEnded -= SessionEnded;
            }
            
            SessionManager.DataReceived -= DataReceived;
        }

        /// <summary>
        /// Only the host seats gamers; other machines learn every seat from the
        /// HostRegisterMessages it sends.
        /// </summary>
        protected void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (SessionManager.Session.IsHost)
            {
                //Send the current state of all the mappings
                foreach (byte id in _gamerMapping.Keys)
                {
                    // The seat number is recovered as the index of the gamer's mapped box in
                    // _readyCheck.
                    int seat = _readyCheck.IndexOf(_gamerMapping[id]);
                    // The Guid and name fields are given Guid.Empty and "Player"; DataReceived
                    // reads only GamerId and Seat.
                    HostRegisterMessage hrm = new HostRegisterMessage(id, Guid.Empty, seat, "Player");

                    // Sent reliably, through the host's first local gamer, to the joining gamer
                    // alone, so the joiner starts with the full seating before its own seat
                    // arrives.
                    SessionManager.Session.LocalGamers[0].SendData(hrm.PrepareForTransport(), SendDataOptions.Reliable, e.Gamer);
                }

                // Runs after the existing seats are sent, so the joiner's own broadcast arrives
                // after them.
                AssignSeat(e.Gamer);
            }
        }

        /// <summary>
        /// Seats a gamer on the host. Seat privacies are laid out around the host's seat; local or
        /// private-slot gamers first try seats marked Filled or Private, then anyone still unseated
        /// tries Public seats, and the result is broadcast.
        /// </summary>
        protected void AssignSeat(NetworkGamer gamer)
        {
            List<int> freeSeats = new List<int> { 0, 1, 2, 3 };

            // A host with no Tag has not been seated yet, so its seat becomes the lowest seat not
            // already tagged by a remote gamer. Example: remote gamers tagged 0 and 2 leave {1,
            // 3}, so hostIndex is 1.
            if (SessionManager.Session.Host.Tag == null)
                foreach(NetworkGamer client in SessionManager.Session.RemoteGamers)
                    freeSeats.Remove((int)client.Tag);

            int hostIndex = SessionManager.Session.Host.Tag == null ? freeSeats[0] : (int)SessionManager.Session.Host.Tag;
            // Seats are counted around the table from the host. Example: hostIndex 1 gives
            // nextIndex 2, partnerIndex 3 and prevIndex 0.
            int nextIndex = (hostIndex + 1) % 4;
            int partnerIndex = (hostIndex + 2) % 4;
            int prevIndex = (hostIndex + 3) % 4;

            SeatPrivacy[] spots = new SeatPrivacy[4];
            // The host's own seat is marked Filled. The local and private-slot pass below fills
            // that seat or a Private one.
            spots[hostIndex] = SeatPrivacy.Filled;
            // Each of the other three seats takes its privacy from the match parameters.
            spots[nextIndex] = Parameters.Opponent1;
            spots[partnerIndex] = Parameters.Partner;
            spots[prevIndex] = Parameters.Opponent2;

            //If they're local or private slots
            if (gamer.IsPrivateSlot || gamer.IsLocal)
            {
                // Scans in seat order, so the lowest empty seat with a matching privacy wins.
                for (int i = 0; i < _readyCheck.Count; i++)
                {
                    if (!_readyCheck[i].Checked.HasValue && (spots[i] == SeatPrivacy.Filled || spots[i] == SeatPrivacy.Private))
                    {
                        _readyCheck[i].Checked = false;
                        _readyCheck[i].Label = gamer.Gamertag;
                        _readyCheck[i].Tint = Color.White;
                        // Dictionary.Add throws if this gamer Id is already mapped.
                        _gamerMapping.Add(gamer.Id, _readyCheck[i]);
                        // Tag holds the seat number; AssignSeat reads the host's Tag on later
                        // joins to lay out the table around it.
                        gamer.Tag = i;
                        break;
                    }
                }
            }

            // Anyone still without a seat takes the first free seat whose privacy is Public. Seats
            // set to any other privacy stay closed to them.
            if (!_gamerMapping.ContainsKey(gamer.Id))
            {
                for (int i = 0; i < _readyCheck.Count; i++)
                {
                    // Checked.HasValue false marks an empty seat, as set in Initialize and
                    // GamerLeft.
                    if (!_readyCheck[i].Checked.HasValue && spots[i] == SeatPrivacy.Public)
                    {
                        _readyCheck[i].Checked = false;
                        _readyCheck[i].Label = gamer.Gamertag;
                        _readyCheck[i].Tint = Color.White;
                        _gamerMapping.Add(gamer.Id, _readyCheck[i]);
                        gamer.Tag = i;
                        break;
                    }
                }
            }

            // Everyone is told the new seat, including the gamer who joined. gamer.Tag holds the
            // seat index on every machine. A gamer for whom no seat was free gets none.
            if (gamer.Tag != null)
            {
                // The Guid and name fields again carry Guid.Empty and "Player"; only the Id and
                // seat are used on receipt.
                HostRegisterMessage hrm = new HostRegisterMessage(gamer.Id, Guid.Empty, (int)gamer.Tag, "Player");
                SessionManager.BroadcastMessage(hrm);
            }
        }

        /// <summary>
        /// Runs on every machine that has session events attached, not only the host.
        /// </summary>
        protected void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            //Free up the seat
            if (_gamerMapping.ContainsKey(e.Gamer.Id))
            {
                // Returns the box to the same empty state Initialize gives it: null, "Empty Seat",
                // SteelBlue.
                _gamerMapping[e.Gamer.Id].Checked = null;
                _gamerMapping[e.Gamer.Id].Label = "Empty Seat";
                _gamerMapping[e.Gamer.Id].Tint = Color.SteelBlue;

                _gamerMapping.Remove(e.Gamer.Id);
            }
        }
        
        /// <summary>
        /// Switches from lobby to match: input and seat handlers are removed and the lobby is
        /// hidden, while GameEnded and SessionEnded stay attached.
        /// </summary>
        protected void GameStarted(object sender, GameStartedEventArgs e)
        {

            DetachFromControl();
            
            SessionManager.Session.GamerJoined -= GamerJoined;
            SessionManager.Session.GamerLeft -= GamerLeft;
            SessionManager.DataReceived -= DataReceived;

            this.Enabled = false;
            this.Visible = false;

            // A Playfield is created only if none exists, so a second GameStarted does not add
            // another.
            if (Game.Components.Count((gc) => {return gc.GetType() == typeof(Playfield);}) == 0) 
            {
                Playfield pf = new Playfield(Game);
                Game.Components.Add(pf);

                IMatch match;
                // Guests get a RemoteMatch over the session and the host gets a LocalMatch.
                if (!SessionManager.Session.IsHost)
                {
                    match = new RemoteMatch(SessionManager.Session);
                }
                else
                {
                    match = new LocalMatch(SessionManager.Session);
                }

                pf.AttachMatch(match);
                // ReturnToLobby re-adds the handlers removed above when the match is over.
                pf.GameOver += ReturnToLobby;

                // Only the host starts the match; the cast holds because the host branch above
                // built a LocalMatch.
                if (SessionManager.Session.IsHost)
                    ((LocalMatch)match).StartMatch();
            }
        }

        /// <summary>
        /// The host clears every gamer's ready flag so the next match needs everyone to ready
        /// again.
        /// </summary>
        protected void GameEnded(object sender, GameEndedEventArgs e)
        {
            if (SessionManager.Session.IsHost)
            {
                SessionManager.Session.ResetReady();
            }

            // Update recomputes this each frame, so it only holds until the next Update.
            _startGame.Active = false;
        }

        protected void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            hostLost = true;
            // With Leave Lobby active, Confirm takes the cancel path, which ends the session and
            // raises LeaveLobby.
            _leaveLobby.Active = true;
        }

        /// <summary>
        /// Undoes GameStarted's hiding: removes the Playfield, shows and enables the lobby, and
        /// reattaches input.
        /// </summary>
        protected void EnableLobby()
        {
            // SingleOrDefault throws if more than one Playfield is registered; GameStarted adds
            // one only when none exists.
            IGameComponent pf = Game.Components.SingleOrDefault((gc) => { return gc.GetType() == typeof(Playfield);});
            if(pf != null)
                Game.Components.Remove(pf);

            this.Enabled = true;
            this.Visible = true;

            AttachToControl();
        }

        /// <summary>
        /// Applies seat assignments from the host. Only HostRegisterMessage is handled; other
        /// message types fall through the switch.
        /// </summary>
        protected void DataReceived(object sender, SessionDataReceivedEventArgs e)
        {
            Message message = Message.ParseData(e.RawData);
            switch (message.MessageType)
            {
                case MessageType.HostRegisterMessage:
                    HostRegisterMessage hrm = (HostRegisterMessage)message;
                    // A seat outside the four boxes is ignored entirely.
                    if (hrm.Seat < 0 || hrm.Seat >= _readyCheck.Count)
                        break;

                    // A gamer not yet mapped is simply bound to the announced box.
                    if (!_gamerMapping.ContainsKey(hrm.GamerId))
                    {
                        _gamerMapping.Add(hrm.GamerId, _readyCheck[hrm.Seat]);
                    }
                    else
                    {
                        // A gamer already mapped is moved: the old box is cleared, the mapping
                        // points at the new box, and the new box is tinted Gray until the gamer is
                        // found below.
                        _gamerMapping[hrm.GamerId].Checked = null;
                        _gamerMapping[hrm.GamerId].Label = "Empty Seat";
                        _gamerMapping[hrm.GamerId] = _readyCheck[hrm.Seat];
                        _gamerMapping[hrm.GamerId].Tint = Color.Gray;
                    }

                    // Only a gamer present in this session fills in the box and gets Tag set.
                    // Example: seat 2 for a found gamer shows its gamertag in _readyCheck[2],
                    // unchecked, White, with Tag 2.
                    NetworkGamer gamer = SessionManager.Session.FindGamerById(hrm.GamerId);
                    if (gamer != null)
                    {
                        _gamerMapping[hrm.GamerId].Checked = false;
                        _gamerMapping[hrm.GamerId].Label = gamer.Gamertag;
                        _gamerMapping[hrm.GamerId].Tint = Color.White;
                        gamer.Tag = hrm.Seat;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reverses the handler removal done in GameStarted before deciding whether to stay.
        /// </summary>
        protected void ReturnToLobby(object sender, GameOverEventArgs e)
        {
            SessionManager.Session.GamerJoined += GamerJoined;
            SessionManager.Session.GamerLeft += GamerLeft;
            SessionManager.DataReceived += DataReceived;

            CardBackground.SetState(Game, true);

            // An early exit leaves the lobby altogether; otherwise the lobby is shown again for
            // another match.
            if (e.EarlyExit)
            {
                // The lobby is left, so no handler stays on the session or on SessionManager.
                DetachSessionEvents();

                //Destroy the session
                SessionManager.EndSession();

                // The sender is the Playfield that raised GameOver, so it is removed from the
                // game's components.
                IGameComponent playfield = (IGameComponent)sender;
                Game.Components.Remove(playfield);

                //Raise the leave lobby event
                if (LeaveLobby != null)
                    LeaveLobby(this, EventArgs.Empty);
            }
            else
            {
                //The host needs to reset the game state
                if (SessionManager.Session.IsHost)
                    SessionManager.Session.EndGame();

                //Reenable the lobby screen
                EnableLobby();
            }
            
        }
        #endregion

        #region Component Setup
        /// <summary>
        /// Builds every on-screen element from the render size, sets up the border texture, then
        /// attaches input and session events.
        /// </summary>
        public override void Initialize()
        {
            width = CommonGraphics.Render.Width;
            int offset = 0;

            // 1.3333334 is 4/3 as a float. At or below it the layout width is derived from the
            // height, with integer division.
            if (Game.GraphicsDevice.Viewport.AspectRatio <= 1.3333334f)
            {
                //Width = 4/3 Height
                width = (CommonGraphics.Render.Height * 4) / 3;

                //Offset from center
                offset = CommonGraphics.Render.Width / 2 - width / 2;
            }
            
            #region Header
            _title = new Element(Game.Content.Load<Texture2D>(@"Headers\Lobby"));
            _title.Tint = Color.White;
            // Scales the header to one tenth of the render height.
            _title.Scale = CommonGraphics.Render.Height / (10f * _title.Texture.Height);
            // Centers the header horizontally with its top one twentieth of the render height
            // down.
            _title.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 20 +
                _title.Texture.Height * _title.Scale / 2f);
            #endregion
            
            #region Seats
            _subTitle1 = new TextPop("Team 1", Color.White);
            Vector2 subSize = CommonGraphics.TitleFont.MeasureString(_subTitle1.Text);
            // Team 1 sits a tenth of the layout width in, plus a quarter of its unscaled text
            // width, level with the header's bottom edge.
            _subTitle1.Location = new Vector2(width / 10 + subSize.X * 0.25f + offset, _title.Location.Y +
                _title.Texture.Height * _title.Scale / 2f);
            _subTitle1.Scale = 0.5f;
            
            _subTitle2 = new TextPop("Team 2", Color.White);
            Vector2 subSize2 = CommonGraphics.TitleFont.MeasureString(_subTitle2.Text);
            // Team 2 is placed 120 pixels below Team 1.
            _subTitle2.Location = new Vector2(width / 10 + subSize2.X * 0.25f + offset, _subTitle1.Location.Y + 120);
            _subTitle2.Scale = 0.5f;

            _readyCheck = new List<CheckBox>();
            CheckBox item = new CheckBox("Empty Seat", CommonGraphics.GameFont);
            // Seat 0 sits under the Team 1 heading; seat 1 under Team 2 below, seat 2 directly
            // under seat 0 and seat 3 directly under seat 1, so partner seats two apart share a
            // team.
            item.Location = new Vector2(width * 0.14f + offset, _subTitle1.Location.Y + subSize.Y * _subTitle1.Scale);
            item.Size = new Vector2(width / 4, 30);
            item.Tint = Color.SteelBlue;
            _readyCheck.Add(item);

            _label = new TextPop("Ready", Color.White);
            _label.Location = new Vector2(item.Location.X + item.Size.X, _subTitle1.Location.Y);
            _label.Scale = 0.5f;

            item = new CheckBox("Empty Seat", CommonGraphics.GameFont);
            item.Location = new Vector2(width * 0.14f + offset, _subTitle2.Location.Y + subSize2.Y * _subTitle2.Scale);
            item.Size = new Vector2(width / 4, 30);
            item.Tint = Color.SteelBlue;
            _readyCheck.Add(item);

            item = new CheckBox("Empty Seat", CommonGraphics.GameFont);
            item.Location = new Vector2(width * 0.14f + offset, _readyCheck[0].Location.Y + _readyCheck[0].Size.Y);
            item.Size = _readyCheck[0].Size;
            item.Tint = Color.SteelBlue;
            _readyCheck.Add(item);

            item = new CheckBox("Empty Seat", CommonGraphics.GameFont);
            item.Location = new Vector2(width * 0.14f + offset, _readyCheck[1].Location.Y + _readyCheck[1].Size.Y);
            item.Size = _readyCheck[1].Size;
            item.Tint = Color.SteelBlue;
            _readyCheck.Add(item);
            #endregion

            #region Hints
            // The controller sheet is read in 200 by 200 cells: the A glyph at (0,0), the B glyph
            // at (200,0).
            _aButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(0, 0, 200, 200));
            // The glyph is scaled so the whole sheet's width spans one twentieth of the render
            // width.
            _aButton.Scale = (float)CommonGraphics.Render.Width / (20 * CommonGraphics.ControllerSheet.Width);
            _aButton.Tint = Color.White;
            // The A glyph's right edge sits at 90% of the layout width, centered half a glyph
            // above the last seat box's top.
            _aButton.Location = new Vector2((width * 0.9f) - _aButton.TextureSource.Value.Width * _aButton.Scale / 2f,
                item.Location.Y - _aButton.TextureSource.Value.Height * _aButton.Scale * 0.5f);

            _aLabelNR = new TextPop("Ready", Color.White);
            Vector2 size = CommonGraphics.GameFont.MeasureString(_aLabelNR.Text);
            // The label text is scaled to 90% of the glyph's drawn height.
            _aLabelNR.Scale = _aButton.TextureSource.Value.Height * _aButton.Scale * 0.9f / size.Y;
            // Each label is placed to the left of its glyph, shifted by half its scaled text width
            // and 85% of the glyph width.
            _aLabelNR.Location = new Vector2(_aButton.Location.X - size.X * _aLabelNR.Scale * 0.5f -
                _aButton.TextureSource.Value.Width * _aButton.Scale * 0.85f, _aButton.Location.Y);

            _aLabelR = new TextPop("UnReady", Color.White);
            size = CommonGraphics.GameFont.MeasureString(_aLabelR.Text);
            _aLabelR.Scale = _aLabelNR.Scale;
            _aLabelR.Location = new Vector2(_aButton.Location.X - size.X * _aLabelR.Scale * 0.5f -
                _aButton.TextureSource.Value.Width * _aButton.Scale * 0.85f, _aButton.Location.Y);

            _aLabelS = new TextPop("Start Game", Color.White);
            size = CommonGraphics.GameFont.MeasureString(_aLabelS.Text);
            _aLabelS.Scale = _aLabelNR.Scale;
            _aLabelS.Location = new Vector2(_aButton.Location.X - size.X * _aLabelS.Scale * 0.5f -
                _aButton.TextureSource.Value.Width * _aButton.Scale * 0.85f, _aButton.Location.Y);

            _bButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(200, 0, 200, 200));
            _bButton.Scale = _aButton.Scale;
            _bButton.Tint = Color.White;
            // The B glyph is directly below the A glyph, centered half a glyph below the same seat
            // top.
            _bButton.Location = new Vector2(_aButton.Location.X, item.Location.Y +
                _bButton.TextureSource.Value.Height * _bButton.Scale * 0.5f);
            
            _bLabelNR = new TextPop("Return to Menu", Color.White);
            size = CommonGraphics.GameFont.MeasureString(_bLabelNR.Text);
            _bLabelNR.Scale = _bButton.TextureSource.Value.Height * _bButton.Scale * 0.9f / size.Y;
            _bLabelNR.Location = new Vector2(_bButton.Location.X - size.X * _bLabelNR.Scale * 0.5f -
                _bButton.TextureSource.Value.Width * _bButton.Scale * 0.85f, _bButton.Location.Y);

            _bLabelR = new TextPop("UnReady", Color.White);
            size = CommonGraphics.GameFont.MeasureString(_bLabelR.Text);
            _bLabelR.Scale = _bLabelNR.Scale;
            _bLabelR.Location = new Vector2(_bButton.Location.X - size.X * _bLabelR.Scale * 0.5f -
                _bButton.TextureSource.Value.Width * _bButton.Scale * 0.85f, _bButton.Location.Y);
            #endregion

            _searchPop = new TextPop("Searching for a game", Color.White);
            _searchPop.Scale = 1.5f;
            _searchPop.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height * 0.65f);
            
            // Shown only on the host; control_ConfirmPressed runs its Execute action, StartGame,
            // when it is active.
            _startGame = new MenuItem(Game.GraphicsDevice, "Start Game", Color.Black, Color.SteelBlue,
                new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height * 0.75f),
                new Vector2(width / 4, CommonGraphics.Render.Height * 0.05f),
                StartGame);

            // Shares Start Game's position; Draw shows it only once the host is lost, and it has
            // no action because Confirm handles it by calling the cancel path.
            _leaveLobby = new MenuItem(Game.GraphicsDevice, "Leave Lobby", Color.Black, Color.SteelBlue,
                new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height * 0.75f),
                new Vector2(width / 4, CommonGraphics.Render.Height * 0.05f),
                null);            

            _gamerMapping = new Dictionary<byte, CheckBox>();
            
            //Just a pretty border to use
            Color[] borderColors = new Color[20];
            for (int i = 0; i < 5; i++)
                borderColors[i] = Color.White;

            for (int i = 0; i < 15; i++)
            {
                float intensity = 1.0f - (float)i / 15;
                borderColors[i + 5] = new Color(intensity, intensity, intensity, intensity);
            }

            // A 20 by 1 texture; Draw stretches it into the border behind the seat list.
            _divider = new Texture2D(Game.GraphicsDevice, 20, 1);
            _divider.SetData<Color>(borderColors);
            
            // Set before AttachSessionEvents below so that call can attach when a session is
            // already active.
            _initialized = true;

            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            AttachToControl();
            AttachSessionEvents();
            
            base.Initialize();
        }

        protected void StartGame()
        {
            SessionManager.Session.StartGame();
        }

        /// <summary>
        /// Start Game is active only on the host when every gamer is ready; otherwise it is cleared
        /// every frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (SessionManager.Active && SessionManager.Session.IsHost
                && SessionManager.Session.IsEveryoneReady)
            {
                _startGame.Active = true;
            }
            else
            {
                _startGame.Active = false;
            }

            //For every player, let's update the ready checks
            if (SessionManager.Active)
            {
                // Each seated gamer's box mirrors its ready flag every frame; gamers without a
                // seat are skipped.
                foreach (NetworkGamer gamer in SessionManager.Session.AllGamers)
                {
                    if (_gamerMapping.ContainsKey(gamer.Id))
                        _gamerMapping[gamer.Id].Checked = gamer.IsReady;
                }
            }
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();

            //Borders
            Vector2 size = CommonGraphics.TitleFont.MeasureString(_subTitle1.Text);

            if (!hostLost)
            {
                // The divider spans from the Team 1 heading's top-left to the bottom of seat 3
                // plus one heading height. Example: a layout width of 1280 gives an x scale of
                // 51.2, so the 20-pixel texture draws 1024 pixels wide.
                _spriteBatch.Draw(_divider,
                    new Vector2(_subTitle1.Location.X - size.X * _subTitle1.Scale / 2, _subTitle1.Location.Y - size.Y * _subTitle1.Scale / 2),
                    null,
                    new Color(0, 0, 0,  150), 0f,
                    new Vector2(0f, 0f),
                    new Vector2(width * 0.04f, _readyCheck[3].Location.Y - _subTitle1.Location.Y + _readyCheck[3].Size.Y + size.Y * _subTitle1.Scale),
                    SpriteEffects.None, 0f);
            }
            
            _title.Draw(_spriteBatch);

            if (hostLost)
            {
                String message = "Connection to Host lost";
                Vector2 messageSize = CommonGraphics.TitleFont.MeasureString(message);

                _spriteBatch.DrawString(CommonGraphics.TitleFont, message,
                    new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2),
                    Color.Black, 0f, new Vector2(messageSize.X / 2, messageSize.Y / 2),
                    1f, SpriteEffects.None, 0f);

                _leaveLobby.Draw(_spriteBatch);
            }
            else
            {
                _subTitle1.Draw(_spriteBatch, CommonGraphics.TitleFont);
                _subTitle2.Draw(_spriteBatch, CommonGraphics.TitleFont);

                _label.Draw(_spriteBatch, CommonGraphics.TitleFont);

                foreach (CheckBox item in _readyCheck)
                    item.Draw(_spriteBatch);

                // Start Game appears only for the host.
                if(SessionManager.Active && SessionManager.Session.IsHost)
                    _startGame.Draw(_spriteBatch);

                _aButton.Draw(_spriteBatch);
                _bButton.Draw(_spriteBatch);

                // The hint labels follow the first local gamer's ready state.
                if(SessionManager.Active && SessionManager.Session.LocalGamers[0].IsReady)
                {
                    if (SessionManager.Session.IsHost && SessionManager.Session.IsEveryoneReady)
                        _aLabelS.Draw(_spriteBatch, CommonGraphics.GameFont);
                    else
                        _aLabelR.Draw(_spriteBatch, CommonGraphics.GameFont);

                    _bLabelR.Draw(_spriteBatch, CommonGraphics.GameFont);
                }
                else
                {
                    _aLabelNR.Draw(_spriteBatch, CommonGraphics.GameFont);
                    _bLabelNR.Draw(_spriteBatch, CommonGraphics.GameFont);
                }
                
                // The searching text stays up until a session is active.
                if (!SessionManager.Active)
                {
                    _searchPop.Draw(_spriteBatch, CommonGraphics.TitleFont);
                }
            }
            
            _spriteBatch.End();
            base.Draw(gameTime);
        }
        #endregion

        #region Control
        /// <summary>
        /// Removing before adding means repeated calls, such as from EnableLobby, leave exactly one
        /// subscription.
        /// </summary>
        protected void AttachToControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            control.ConfirmPressed -= control_ConfirmPressed;
            control.ConfirmPressed += control_ConfirmPressed;
            control.CancelPressed -= control_CancelPressed;
            control.CancelPressed += control_CancelPressed;
        }

        protected void DetachFromControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            control.ConfirmPressed -= control_ConfirmPressed;
            control.CancelPressed -= control_CancelPressed;
        }

        /// <summary>
        /// With Leave Lobby active, Confirm behaves as Cancel; otherwise it toggles the first local
        /// gamer's ready flag.
        /// </summary>
        protected void control_ConfirmPressed(object sender, EventArgs e)
        {
            if (_leaveLobby.Active)
            {
                control_CancelPressed(sender, e);
                return;
            }

            if (SessionManager.Active)
            {
                SessionManager.Session.LocalGamers[0].IsReady = !SessionManager.Session.LocalGamers[0].IsReady;

                if (SessionManager.Session.LocalGamers[0].IsReady)
                    CommonSounds.Play("ItemSelected");
                else
                {
                    // The unready sound is skipped when the press is about to start the game.
                    if(!_startGame.Active)
                        CommonSounds.Play("ItemCancelled");
                }
                
                // _startGame.Active still holds what Update computed before this press, so when it
                // is set the press both flips the host's ready flag and starts the game.
                if (_startGame.Active && _startGame.Execute != null)
                {
                    CommonSounds.Play("Blip");
                    _startGame.Execute();
                }
            }
        }

        public event EventHandler LeaveLobby;
        /// <summary>
        /// When a session is active and the first local gamer is ready, Cancel only unreadies;
        /// otherwise, including when no session is active, it detaches all handlers, ends the
        /// session and raises LeaveLobby.
        /// </summary>
        protected void control_CancelPressed(object sender, EventArgs e)
        {
            if (SessionManager.Active && SessionManager.Session.LocalGamers.Count > 0 &&
                SessionManager.Session.LocalGamers[0].IsReady)
                SessionManager.Session.LocalGamers[0].IsReady = false;
            else
            {
                DetachFromControl();
                DetachSessionEvents();
                // SessionJoined is removed too, so a session that has not joined yet cannot
                // reattach handlers to a lobby that has been left.
                SessionManager.SessionJoined -= SessionJoined;

                SessionManager.EndSession();
                
                if (LeaveLobby != null)
                    LeaveLobby(this, EventArgs.Empty);
            }

            // Played in both cases, after either unreadying or leaving.
            CommonSounds.Play("ItemCancelled");
        }
        #endregion
    }
}
