/*
 * Runs the bidding and trump-suit overlay. Initialize lays out four stacked boxes, one per bidder
 * in the given order, and they animate as CurrentBidder changes. Setting CanBid or CanCallSuit to
 * true attaches input handlers that adjust the local bid or the suit grid; confirming detaches
 * them and raises BidSelected or SuitSelected. AddBid records each bid and, after the fourth,
 * collapses the losing boxes and enlarges the winner, whose finished animation switches the title
 * to a waiting message. GrabHint scores the local hand per suit to give the suggested suit and bid
 * shown in hint mode, and a pause key toggles a Pause menu that disables this component.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prideza.Engine;
using Prideza.Events;
using Prideza.UI.Animation;
using BasicEffect = Prideza.UI.Animation.BasicEffect;

namespace Prideza.UI
{
    public class BidSuitDialog : DrawableGameComponent
    {
        SpriteBatch _spriteBatch;

        Rectangle _dialogBox;

        /// <summary>
        /// Bid shown for the local player: -1 means pass; otherwise it runs from Minimum to 13, or
        /// to 14 when AceDeuce is set.
        /// </summary>
        int _currentBid;
        /// <summary>
        /// A position within _allowedSuits, not a suit number; confirmSuit maps it back through
        /// AllowedSuits.
        /// </summary>
        int _currentSuit;

        List<PlayingCard> _localCards;

        bool _canBid;
        bool _canCallSuit;

        /// <summary>
        /// Title drawn above the boxes. Draw sets it to "Choose a suit" while the local player
        /// picks, and EffectFinished sets "Selecting a suit" if it is still empty.
        /// </summary>
        string _suitMessage = "";

        public List<PlayingCard> LocalCards
        {
            get { return _localCards; }
            set
            {
                // Recomputing the hint at once keeps the suggestion in step with the current hand.
                _localCards = value;
                GrabHint();
            }
        }

        public bool CanBid
        {
            get { return _canBid; }
            set
            {
                // Only true has an effect: it shows the bid controls on the current bidder's box
                // and subscribes the bid handlers, which confirmBid later detaches; assigning
                // false changes nothing.
                if (value == true)
                {
                    _canBid = value;
                    _boxes[_currentBidder].Bid = _currentBid;
                    _boxes[_currentBidder].DrawControls = true;

                    Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
                    control.ConfirmPressed += confirmBid;
                    control.LeftPressed += decreaseBid;
                    control.RightPressed += increaseBid;
                }
            }
        }

        public bool CanCallSuit
        {
            get { return _canCallSuit; }
            set
            {
                // As with CanBid, only true acts; the five handlers stay attached until
                // confirmSuit removes them.
                if (value == true)
                {
                    _canCallSuit = value;

                    Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
                    control.ConfirmPressed += confirmSuit;
                    control.LeftPressed += moveSuitLeft;
                    control.RightPressed += moveSuitRight;
                    control.UpPressed += moveSuitUp;
                    control.DownPressed += moveSuitDown;
                }
            }
        }

        Guid _currentBidder;

        public Guid CurrentBidder
        {
            get { return _currentBidder; }
            set
            {
                // IndexOf gives -1 for Guid.Empty, so on the first assignment former is -1 and any
                // bidder in the order counts as later.
                int former = _bidOrder.IndexOf(_currentBidder);
                int newer = _bidOrder.IndexOf(value);

                // The outgoing box is animated back and faded to its team's base colour at
                // TeamColors[former % 2].
                if(_currentBidder != Guid.Empty)
                { 
                    BasicEffect effect = new BasicEffect(_boxes[_currentBidder], 250, Vector2.Zero, new Vector2(1f, 0.5f), 0f);
                    Manager.AddAnimation(effect);
                    FadeEffect fade = new FadeEffect(_boxes[_currentBidder], 250, _teamColors[former % 2]);
                    Manager.AddAnimation(fade);
                }

                // The incoming box fades to the highlight colour at TeamColors[newer % 2 + 2], so
                // TeamColors needs at least four entries; team alternates with position in the bid
                // order.
                BasicEffect effect2 = new BasicEffect(_boxes[value], 250, new Vector2(0, -_boxes[value].Size.Y), new Vector2(1f, 2f), 0f);
                Manager.AddAnimation(effect2);
                FadeEffect fade2 = new FadeEffect(_boxes[value], 250, _teamColors[newer % 2 + 2]);
                Manager.AddAnimation(fade2);

                // The animations above run in every case, but the stored bidder only advances to
                // someone later in the order; naming the same or an earlier bidder leaves it
                // unchanged.
                if (newer > former)
                    _currentBidder = value;
            }
        }

        int _minimum;

        public int Minimum
        {
            get { return _minimum; }
            set
            {
                // Because GrabHint enumerates LocalCards, LocalCards has to be assigned before
                // Minimum.
                _minimum = value;
                GrabHint();
            }
        }

        bool _canPass;

        public bool CanPass
        {
            get { return _canPass; }
            set
            {
                // This resets the starting bid, so set it after Minimum: with Minimum 8, false
                // starts the selector at 8 and true starts it at pass (-1).
                _canPass = value;
                if (_canPass)
                    _currentBid = -1;
                else
                    _currentBid = _minimum;
            }
        }

        bool _aceDeuce;

        public bool AceDeuce
        {
            get { return _aceDeuce; }
            set { _aceDeuce = value; }
        }

        /// <summary>
        /// Suggestions from GrabHint; -1 until it runs, and hintBid stays -1 when no score range
        /// fits or the suggestion would not beat an existing bid.
        /// </summary>
        int hintSuit = -1;
        int hintBid = -1;

        Color[] _teamColors;

        public Color[] TeamColors
        {
            get { return _teamColors; }
            set { _teamColors = value; }
        }

        List<int> _allowedSuits;

        public List<int> AllowedSuits
        {
            get { return _allowedSuits; }
            set
            {
                // Empty lists are ignored, and a new list is taken only when Minimum is -1 or the
                // current bid is above 13; otherwise the previous list, by default all four suits,
                // remains.
                if (value.Count > 0)
                {
                    if (Minimum == -1 || _currentBid > 13)
                    {
                        _allowedSuits = value;
                    }
                }
            }
        }

        List<Guid> _bidOrder;
        Dictionary<Guid, BidBox> _boxes;

        Dictionary<Guid, string> _names;

        public BidSuitDialog(Game game, Guid[] bidOrder, Dictionary<Guid, string> bidderNames)
            : base(game)
        {
            // The copy fixes display and team order; Initialize reads its first four entries.
            _bidOrder = new List<Guid>(bidOrder);
            _boxes = new Dictionary<Guid, BidBox>();
            _names = bidderNames;

            Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
            control.PausePressed += control_PausePressed;

            // The pause handler, and this handler too, are detached when this component leaves
            // Game.Components, so neither the input service nor the collection keeps it alive.
            Game.Components.ComponentRemoved += ReleasePause;

            // Starts at pass until CanPass or increaseBid sets a real value.
            _currentBid = -1;
            _allowedSuits = new List<int>() { 0, 1, 2, 3 };
        }

        protected void ReleasePause(object sender, GameComponentCollectionEventArgs e)
        {
            // ComponentRemoved fires for every component, so only the removal of this dialog
            // detaches the handlers.
            if (e.GameComponent == this)
            {
                Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
                control.PausePressed -= control_PausePressed;
                Game.Components.ComponentRemoved -= ReleasePause;
            }
        }

        public override void Initialize()
        {
            // Layout sits in a centred 4:3 area. At 1280x720 the area is 960 wide from x=160,
            // which gives a dialog at x=280, y=36 that is 720 wide and 468 high.
            int areaWidth = CommonGraphics.Render.Height * 4 / 3;

            int areaLeft = CommonGraphics.Render.Width/2 - areaWidth/2;

            _dialogBox.X = areaLeft + areaWidth*125/1000;
            _dialogBox.Y = CommonGraphics.Render.Height * 5 / 100;
            _dialogBox.Width = areaWidth * 75 / 100;
            _dialogBox.Height = CommonGraphics.Render.Height * 65 / 100;

            Texture2D texture = new Texture2D(Game.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            texture.SetData<Color>(new Color[] { new Color(255,255,255,255) });

            // Boxes stack downward from one box-height below the dialog top, each placed at the
            // previous box's bottom; with a 468 dialog each box is 93.6 high and the first starts
            // at y=36+93=129. TeamColors must already be set, and names missing from the
            // dictionary show as Unknown.
            for (int i = 0; i < 4; i++)
            {
                string player = (_names.ContainsKey(_bidOrder[i]) ? _names[_bidOrder[i]] : "Unknown");

                BidBox box = new BidBox(CommonGraphics.DialogTexture, player);
                box.Size = new Vector2(_dialogBox.Width, _dialogBox.Height*20/100);
                box.Location = new Vector2(_dialogBox.X, 
                    i==0? _dialogBox.Y + _dialogBox.Height*20/100 : _boxes[_bidOrder[i-1]].Location.Y + _boxes[_bidOrder[i-1]].Size.Y);
                box.Tint = _teamColors[i % 2];

                _boxes.Add(_bidOrder[i], box);
            }

            // Drawn after components with a lower DrawOrder, so it overlays them.
            DrawOrder = 100;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Pushes the latest suggested bid into every box each frame, since GrabHint can change
            // it whenever the cards or Minimum change.
            foreach (BidBox box in _boxes.Values)
            {
                box.Hint = hintBid;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();

            // A full-screen shadow dims the table before the boxes are drawn over it.
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.White);

            foreach (BidBox box in _boxes.Values)
            {
                box.Draw(_spriteBatch);
            }

            if (_canCallSuit)
            {
                _suitMessage = "Choose a suit";

                Rectangle suitRec = new Rectangle();
                suitRec.Width = CommonGraphics.Render.Width / 16;
                suitRec.Height = suitRec.Width;

                Rectangle suitSheet = new Rectangle();
                suitSheet.Width = CommonGraphics.ButtonSheet.Width / 5;
                suitSheet.Height = CommonGraphics.ButtonSheet.Height / 2;

                // Icons fill a two-column grid in list order: entry i sits at column i % 2 and row
                // i / 2, a third of the dialog apart. Its image comes from the second row of a
                // five-column sheet, with the column chosen by the suit number itself.
                for (int i = 0; i < _allowedSuits.Count; i++)
                {
                    suitSheet.X = _allowedSuits[i] * suitSheet.Width;
                    suitSheet.Y = suitSheet.Height;

                    suitRec.X = _dialogBox.X + _dialogBox.Width / 3 + (i % 2) * (_dialogBox.Width / 3);
                    suitRec.Y = _dialogBox.Y + _dialogBox.Height / 3 + (i / 2) * (_dialogBox.Height / 3);

                    // _currentSuit is compared with the grid position i, which matches how the
                    // move handlers navigate.
                    Color iconColor = (_currentSuit == i) ? Color.White : Color.Gray;

                    // The origin is half a sheet cell (a fifth of the width halved, half the
                    // height halved), which centres each icon on its grid point.
                    _spriteBatch.Draw(CommonGraphics.ButtonSheet, suitRec, suitSheet, iconColor, 0f,
                        new Vector2(CommonGraphics.ButtonSheet.Width / 10, CommonGraphics.ButtonSheet.Height / 4),
                        SpriteEffects.None, 0f);
                }

                if (CommonGraphics.HintMode)
                {
                    // A hintSuit of 0, or any value not matched below, reads as Hearts, which
                    // matches GrabHint's default best suit of 0.
                    string sText = "Hearts";

                    if (hintSuit == 1)
                        sText = "Clubs";
                    else if (hintSuit == 2)
                        sText = "Diamonds";
                    else if (hintSuit == 3)
                        sText = "Spades";

                    string hint = string.Format("Recommended suit is {0}", sText);

                    Vector2 size = CommonGraphics.GameFont.MeasureString(hint);

                    _spriteBatch.DrawString(CommonGraphics.GameFont, hint,
                        new Vector2(_dialogBox.X + _dialogBox.Width / 2 - size.X / 2, _dialogBox.Y + _dialogBox.Height * 0.9f),
                        Color.LightGray);
                }
            }

            // Drawn with a centring origin; an empty _suitMessage draws nothing visible.
            Vector2 titleSize = CommonGraphics.TitleFont.MeasureString(_suitMessage);

            _spriteBatch.DrawString(CommonGraphics.TitleFont, _suitMessage,
                new Vector2(_dialogBox.X + _dialogBox.Width / 2, _dialogBox.Y + _dialogBox.Height * 0.06f),
                Color.White, 0f, new Vector2(titleSize.X / 2, 0f), 1f, SpriteEffects.None, 0f);

            // The local hand is shown only while this player is bidding or choosing a suit.
            if (_canBid || _canCallSuit)
            {
                foreach (PlayingCard card in _localCards)
                {
                    card.Draw(_spriteBatch);
                }
            }

            _spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// One handler both opens and closes the pause menu: it is also attached to the menu's
        /// UnPause event, so either the key or the menu toggles back.
        /// </summary>
        protected void control_PausePressed(object sender, EventArgs e)
        {
            Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));

            UI.Menu.Pause pause = (UI.Menu.Pause)Game.Components.FirstOrDefault(c => c.GetType() == typeof(UI.Menu.Pause));

            if (pause == null)
            {
                // While paused, every input handler that checks Enabled ignores keys, and pause
                // listening stops so only the menu can resume.
                this.Enabled = false;
                control.PausePressed -= control_PausePressed;

                pause = new Menu.Pause(Game);
                pause.UnPause += new EventHandler(control_PausePressed);

                Game.Components.Add(pause);
            }
            else
            {
                // The menu's hook is dropped before removal, then pause listening and input are
                // restored.
                pause.UnPause -= control_PausePressed;

                Game.Components.Remove(pause);

                control.PausePressed += control_PausePressed;
                this.Enabled = true;
            }
        }

        /// <summary>
        /// Runs when the winner's enlarge animation from AddBid completes. The bid on that box is
        /// cleared to 0, and the title becomes a waiting message unless Draw has already set
        /// "Choose a suit".
        /// </summary>
        protected void EffectFinished(object sender, EffectFinishedEventArgs e)
        {
            BidBox box = (BidBox)e.EffectTarget;
            box.Bid = 0;

            if (string.IsNullOrEmpty(_suitMessage))
                _suitMessage = "Selecting a suit";
        }

        private void confirmBid(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
                // Handlers come off before BidSelected is raised, so a repeated confirm press
                // cannot submit twice; clearing _canBid also hides the hand in Draw.
                control.ConfirmPressed -= confirmBid;

                control.LeftPressed -= decreaseBid;
                control.RightPressed -= increaseBid;

                _canBid = false;

                foreach (BidBox box in _boxes.Values)
                    box.DrawControls = false;

                // The selection sound plays only when someone subscribes; with no subscriber the
                // bid goes nowhere.
                if (BidSelected != null)
                {
                    BidSelected(this, new BidSelectedEventArgs(_currentBid));
                    CommonSounds.Play("ItemSelected");
                }
            }
        }

        private void decreaseBid(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                bool moved = false;

                // Steps down to Minimum; below that, the only further step is to pass (-1), and
                // only when allowed. With Minimum 7, bid 7 and CanPass true, a press gives -1 and
                // a second press plays NotAllowed.
                if (_currentBid > Minimum)
                {
                    _currentBid--;
                    moved = true;
                }
                else if (_canPass)
                {
                    if (_currentBid != -1)
                    {
                        _currentBid = -1;
                        moved = true;
                    }
                }

                if (moved)
                    CommonSounds.Play("Click");
                else
                    CommonSounds.Play("NotAllowed");


                // The box is refreshed even when nothing moved.
                _boxes[_currentBidder].Bid = _currentBid;
                _boxes[_currentBidder].MinusColor = Color.White;
            }
        }

        private void increaseBid(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                bool moved = false;

                // From pass the selector jumps straight to Minimum, unless Minimum is 14 or more
                // without AceDeuce. Otherwise it rises to 13, or to 14 with AceDeuce: bid 13 with
                // AceDeuce becomes 14, and without it plays NotAllowed.
                if (_currentBid == -1)
                {
                    if (Minimum < 14 || AceDeuce)
                    {
                        _currentBid = Minimum;
                        moved = true;
                    }
                }
                else
                {
                    if ((_currentBid < 13) || (_currentBid == 13 && AceDeuce))
                    {
                        _currentBid++;
                        moved = true;
                    }
                }

                if (moved)
                    CommonSounds.Play("Click");
                else
                    CommonSounds.Play("NotAllowed");

                _boxes[_currentBidder].Bid = _currentBid;
                _boxes[_currentBidder].PlusColor = Color.White;
            }
        }

        private void confirmSuit(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                Input.IControl control = (Input.IControl)Game.Services.GetService(typeof(Input.IControl));
                control.ConfirmPressed -= confirmSuit;

                control.LeftPressed -= moveSuitLeft;
                control.RightPressed -= moveSuitRight;
                control.UpPressed -= moveSuitUp;
                control.DownPressed -= moveSuitDown;

                // Pause handling is detached here as well, so once a suit is chosen the pause key
                // no longer opens the menu from this dialog.
                control.PausePressed -= control_PausePressed;

                _canCallSuit = false;

                if (SuitSelected != null)
                {
                    // The grid position is translated to the actual suit number: AllowedSuits {1,
                    // 3} at position 1 selects suit 3.
                    SuitSelected(this, new SuitSelectedEventArgs(AllowedSuits[_currentSuit]));
                    CommonSounds.Play("ItemSelected");
                }
            }
        }

        private void moveSuitLeft(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                // Navigation treats _allowedSuits as a two-column grid, and left works only from
                // the right column (odd positions).
                if ((_currentSuit % 2) > 0)
                {
                    _currentSuit--;
                    CommonSounds.Play("Click");
                }
                else
                    CommonSounds.Play("NotAllowed");
            }
        }

        private void moveSuitRight(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                // Right needs the left column and an entry after this one; with three suits,
                // position 2 cannot move right.
                if ((_currentSuit % 2) < 1 && _currentSuit < _allowedSuits.Count - 1)
                {
                    _currentSuit++;
                    CommonSounds.Play("Click");
                }
                else
                    CommonSounds.Play("NotAllowed");
            }
        }

        private void moveSuitUp(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                // Up works from the second row and moves back two positions.
                if (_currentSuit / 2 > 0)
                {
                    _currentSuit -= 2;
                    CommonSounds.Play("Click");
                }
                else
                    CommonSounds.Play("NotAllowed");
            }
        }

        private void moveSuitDown(object sender, EventArgs e)
        {
            if (Enabled == true)
            {
                // Down needs the first row and an entry two places later: with three suits, 0
                // moves to 2 but 1 stays.
                if ((_currentSuit / 2) < 1 && _currentSuit < _allowedSuits.Count - 2)
                {
                    _currentSuit += 2;
                    CommonSounds.Play("Click");
                }
                else
                    CommonSounds.Play("NotAllowed");
            }
        }

        private void GrabHint()
        {
            // Each trump card's value modulo 13 indexes this table to give its contribution to
            // that suit's score.
            List<int> ranks = new List<int>(new int[] { 5, 0, 0, -3, 0, 0, 0, 0, 2, 5, 9, 13, 17 });

            // If no suit scores above 0, the suggested suit stays 0.
            int bestScore = 0;
            int bestSuit = 0;

            for (int i = 0; i < 4; i++)
            {
                // For suit i, collects the values of the cards the engine treats as trump, ordered
                // by value modulo 13 from highest down.
                List<int> vals = LocalCards.Where(c => Prideza.Engine.Match.LocalMatch.isTrump(c.CardValue, i)).OrderByDescending(c => c.CardValue % 13).Select(c => c.CardValue).ToList();

                int tempScore = 0;

                foreach (int val in vals)
                {

                    int rank = val % 13;
                    // A value with remainder 0 is scored at index 12 when the raw value 12 is
                    // among the trumps, else at index 11 when 11 is, else at index 0.
                    if (((val % 13) == 0))
                    {
                        if (vals.Contains(12))
                            rank = 12;
                        else if (vals.Contains(11))
                            rank = 11;
                    }
                    tempScore += ranks[rank];
                }

                // More than four trumps adds 12 and then half again: a raw score of 20 becomes 32
                // + 16 = 48.
                if (vals.Count > 4)
                {
                    tempScore = (tempScore + 12) + (tempScore + 12) / 2;
                }

                if (tempScore > bestScore)
                {
                    bestScore = tempScore;
                    bestSuit = i;
                }
            }

            // Pairs of exclusive bounds; a score strictly inside pair k suggests a bid of k + 7.
            List<int> thresholds = new List<int>()
            {
                19, 39,
                35, 50,
                44, 60,
                55, 70,
                60, 75,
                70, 85,
                80, 95,
                90, 200
            };

            int bestBid = -1;
            // Because the ranges overlap, later matching pairs overwrite earlier ones: a score of
            // 45 fits (35, 50) for 8 and then (44, 60) for 9, so it ends at 9. A score of 19 or
            // less matches none and stays -1.
            for (int i = 0; i < thresholds.Count; i += 2)
            {
                if (bestScore > thresholds[i] && bestScore < thresholds[i + 1])
                    bestBid = (i / 2) + 7;

                // Checked on every pass: a suggestion no higher than the largest bid on any box is
                // reset to -1, and before Initialize fills _boxes the limit is -1.
                int maxBid = (_boxes == null || _boxes.Count == 0) ? -1 : _boxes.Max(b => b.Value.Bid);
                if (bestBid <= maxBid)
                    bestBid = -1;
            }

            hintSuit = bestSuit;
            hintBid = bestBid;
        }

        /// <summary>
        /// Counts AddBid calls; the resolution below runs once, on exactly the fourth call.
        /// </summary>
        int bids = 0;

        public void AddBid(Guid player, int bid)
        {
            _boxes[player].Bid = bid;
            bids++;

            if (bids == 4)
            {
                BidBox max = null;
                // Walks the boxes in bid order, keeping the highest bid; ties stay with the
                // earlier bidder because the comparison is strict. Bids of 7, 9, 9, -1 make the
                // second bidder the winner.
                for (int i = 0; i < _boxes.Count; i++)
                {
                    if (max == null || _boxes[_bidOrder[i]].Bid > max.Bid)
                    {
                        // Each new leader gets its team's base colour back; earlier leaders and
                        // all lower boxes are collapsed to scale 0.
                        _boxes[_bidOrder[i]].Tint = _teamColors[i % 2];

                        if (max != null)
                        {
                            max.Scale = 0f;
                        }

                        max = _boxes[_bidOrder[i]];
                    }
                    else
                    {
                        _boxes[_bidOrder[i]].Scale = 0f;
                    }
                }

                if (max != null)
                {
                    // The vertical scale stretches the winner to the dialog's height, for example
                    // 468 / 93.6 = 5, and the offset runs from the box to the dialog top;
                    // EffectFinished then updates the title.
                    float scale = _dialogBox.Height / max.Size.Y;
                    BasicEffect effect = new BasicEffect(max, 1000, new Vector2(0, _dialogBox.Y - max.Location.Y), new Vector2(1f, scale), 0f);
                    effect.EffectFinished += EffectFinished;
                    Manager.AddAnimation(effect);
                }
            }
        }

        /// <summary>
        /// Raised by confirmBid with the chosen bid, where -1 is a pass.
        /// </summary>
        public event EventHandler<BidSelectedEventArgs> BidSelected;

        /// <summary>
        /// Raised by confirmSuit with the suit number taken from AllowedSuits.
        /// </summary>
        public event EventHandler<SuitSelectedEventArgs> SuitSelected;
    }
}
