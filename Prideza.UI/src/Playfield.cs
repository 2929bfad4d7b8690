/*
 * Renders the card table for one match, turning the match's events into card animations and
 * controller input into the player's choices. Match events arrive through UIEvent into a locked
 * queue. Update starts them one at a time on a BackgroundWorker, but only while _state is Waiting
 * and no animation runs; the chosen handler fills the addition and deletion buffers and starts
 * effects whose finish sets _state back to Waiting. The next Update drains those buffers into the
 * per-seat hands or the table list, lays each changed hand out on an arc and sorts the local hand
 * by trump. Draw paints, in order, the playmat, hint glows, hands, table cards, names, trump pile
 * and finally the bury or game-over overlay. Controller events from the IControl service move a
 * cursor over the local hand and send the played card, buried cards and game over out through the
 * public events; nothing from the match is processed until AttachMatch supplies it.
 */
namespace Prideza.UI {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    
    using Prideza.Engine;
    using Match = Prideza.Engine.Match;
    using Prideza.Events;
    using Prideza.Input;
    using Prideza.UI.Animation;
    using Effect = Prideza.UI.Animation.Effect;
    using BasicEffect = Prideza.UI.Animation.BasicEffect;
    using Prideza.UI.Menu;

    using Guide = Microsoft.Xna.Framework.GamerServices.Guide;

    public class Playfield : DrawableGameComponent, IPlayResponder {
        /// <summary>
        /// Shows bid, trump suit and scores. Its Suit is the trump that Update, Draw and the hint
        /// logic consult, and a value below zero is treated as no suit yet. It joins the game's
        /// components in the constructor and is removed when the game ends.
        /// </summary>
        private ScoreBox _scoreBox;
        /// <summary>
        /// Bid and suit dialog, created by the first BidRequested of a hand and removed and set to
        /// null in SuitCalled, so a non-null value means bidding is under way.
        /// </summary>
        private BidSuitDialog _dialog;
        /// <summary>
        /// Match being shown, set by AttachMatch. Update pumps its messages and players every frame
        /// once it is set, and its Trump decides which dealt or removed cards count as trumps.
        /// </summary>
        private IMatch _matchData;
        
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Gate for the event queue: Running from the start of an event until its worker completes
        /// or an effect finishes, Waiting otherwise. ProcessNextEvent is only reached while
        /// Waiting.
        /// </summary>
        private UIState _state;
        
        /// <summary>
        /// Match events waiting to be shown. UIEvent enqueues and ProcessNextEvent dequeues, both
        /// under a lock on the queue itself, so events are shown in arrival order.
        /// </summary>
        private Queue<EventArgs> _eventQueue;

        /// <summary>
        /// Cards in each seat's hand, keyed by seat. Update creates a seat's entry when its first
        /// cards arrive. Cards of other seats carry CardValue 52 until a play or a burial gives
        /// them their real value.
        /// </summary>
        private Dictionary<PlayerPosition, List<PlayingCard>> _cards;
        
        /// <summary>
        /// Cards waiting to enter a hand, or to enter the table under Center. They are filled by
        /// event handlers and emptied in Update.
        /// </summary>
        private Dictionary<PlayerPosition, List<PlayingCard>> _additionBuffer;
        /// <summary>
        /// Cards waiting to leave a hand, or to leave the table under Center. Event handlers fill
        /// it and Update empties it; a trump leaving Center goes onto the played-trumps pile
        /// instead of vanishing.
        /// </summary>
        private Dictionary<PlayerPosition, List<PlayingCard>> _deletionBuffer;
        
        /// <summary>
        /// Screen rectangle of each seat's hand, filled in Initialize. Center has no entry, so
        /// Update lays out only the four seats and skips table cards.
        /// </summary>
        private Dictionary<PlayerPosition, Rectangle> _cardArea;
        /// <summary>
        /// Cards on the table in the current trick, in arrival order. Update replaces this list
        /// each frame with the merged result of the Center buffers.
        /// </summary>
        private List<PlayingCard> _playedCards;
        /// <summary>
        /// Trumps that have left the table this hand, kept sorted by CardValue % 13 and drawn as a
        /// pile by the left seat. Update clears it once _suitCalled is false.
        /// </summary>
        private List<PlayingCard> _trumpsPlayed;

        /// <summary>
        /// Controller button image drawn beside the trump pile while the pile holds cards.
        /// </summary>
        private Element yButton;

        /// <summary>
        /// Caption drawn with yButton above the pile.
        /// </summary>
        private TextPop yLabel;
        /// <summary>
        /// Resting positions of the local hand from its last layout, index-matched to _cards[Self]
        /// and stored without the cursor lift. The cursor moves animate cards relative to these
        /// positions.
        /// </summary>
        private List<Vector2> _originalLocations;

        /// <summary>
        /// True from SuitCalled until HandCompleted. It enables the cursor lift in layout, keeps
        /// the trump pile from being cleared, and lets CardsDealt skip a seat that is sitting out.
        /// </summary>
        private bool _suitCalled = false;       

        /// <summary>
        /// Set by GameComplete or AbandonGame. Draw then shows an end overlay, and Confirm leaves
        /// the game.
        /// </summary>
        private bool _gameOver = false;
        /// <summary>
        /// Whether the local team won, copied from GameCompleteEventArgs. It picks the win and loss
        /// colors on the final score screen.
        /// </summary>
        private bool _didWin = false;
        /// <summary>
        /// Set together with _gameOver when the match is abandoned. Draw then shows the
        /// lost-connection message instead of scores, and GameOverEventArgs carries the flag out.
        /// </summary>
        private bool _abandoned = false;

        /// <summary>
        /// Win or loss caption built in GameComplete. It is null until then, which DrawGameComplete
        /// checks before drawing it.
        /// </summary>
        private TextPop _winPop;        
        
        // Handling for suggestions from hint operation
        private PlayerPosition _requestedPosition;
        /// <summary>
        /// Set by NoteRequest and cleared by RoundCompleted. While true, Draw glows every card in
        /// the hand of _requestedPosition, the seat asked to play.
        /// </summary>
        private bool _drawShine = false;
        /// <summary>
        /// Copied from the card request. When true, every card of the asked seat glows yellow and
        /// the hint logic may suggest a non-trump.
        /// </summary>
        private bool _allowOff = false;
        /// <summary>
        /// Card that NoteRequest picks as a hint, reset to null on each request. Draw paints its
        /// glow red in hint mode; it stays null when no rule matches.
        /// </summary>
        private PlayingCard suggestion = null;

        // Handling the burying of cards
        private bool bury = false;
        /// <summary>
        /// The local cards chosen for burial while bury is true. Confirm toggles the card under the
        /// cursor, and X sends the values once the count equals hand size minus six. Each
        /// BuryRequest replaces it with a new list.
        /// </summary>
        private List<PlayingCard> toBury;

        // Event handlers
        private EventHandler<BidSelectedEventArgs> BidPlacedHandler;
        /// <summary>
        /// Backing fields for the public events below. Keeping them as fields lets this class hand
        /// them straight to the dialog and invoke CardSelected and BuryCardsSelected itself.
        /// </summary>
        private EventHandler<SuitSelectedEventArgs> SuitPlacedHandler;
        private EventHandler<CardSelectedEventArgs> CardSelectedHandler;
        private EventHandler<BuryCardsSelectedEventArgs> BuryCardsSelectedHandler;

        #region User-input handling
        /// <summary>
        /// Index of the card under the cursor in _cards[Self]. Left and Right keep it inside the
        /// hand, and Update pulls it back one step when cards leave. Example: with six cards and
        /// the cursor on index 5, one card is played, the count drops to five and the cursor moves
        /// to 4.
        /// </summary>
        private int cursorPosition;
        /// <summary>
        /// Raised from Confirm once the game is over and not in trial mode, with GameOverEventArgs
        /// built from _abandoned.
        /// </summary>
        public EventHandler<GameOverEventArgs> GameOver;
        #endregion

        #region Initialization
        /// <summary>
        /// Builds the collections and both buffers before any event can arrive, and starts in
        /// Waiting so the first Update can take an event. The score box joins the game's components
        /// here, so it updates and draws on its own.
        /// </summary>
        public Playfield(Game game)
            : base(game) {
            _scoreBox = new ScoreBox(game);            

            _eventQueue = new Queue<EventArgs>();
            _cards = new Dictionary<PlayerPosition, List<PlayingCard>>();
            _cardArea = new Dictionary<PlayerPosition, Rectangle>();
            _playedCards = new List<PlayingCard>();
            _trumpsPlayed = new List<PlayingCard>();

            CreateBuffers();

            _state = UIState.Waiting;

            game.Components.Add(_scoreBox);            
        }

        public override void Initialize() {
            CardBackground.SetState(Game, false);

            // The seat areas sit on a board whose width is 4/3 of the render height, centered
            // horizontally. At 1280 by 720 the board is 960 wide from x 160. Self gets (448, 576,
            // 384, 144), Left (256, 162, 144, 396), Right (880, 162, 144, 396) and Across (448, 0,
            // 384, 144).
            int boardWidth = CommonGraphics.Render.Height * 4 / 3;
            int boardCenter = CommonGraphics.Render.Width / 2;
            int boardLeft = boardCenter - boardWidth / 2;

            _cardArea.Add(PlayerPosition.Self,
                new Rectangle(boardLeft + boardWidth * 3 / 10,
                    CommonGraphics.Render.Height * 8 / 10,
                    boardWidth * 4 / 10,
                    CommonGraphics.Render.Height * 2 / 10));
            _cardArea.Add(PlayerPosition.Left,
                new Rectangle(boardLeft + boardWidth * 1 / 10,
                    CommonGraphics.Render.Height * 225 / 1000,
                    boardWidth * 15 / 100,
                    CommonGraphics.Render.Height * 55 / 100));
            _cardArea.Add(PlayerPosition.Right,
                new Rectangle(boardLeft + boardWidth * 75 / 100,
                    CommonGraphics.Render.Height * 225 / 1000,
                    boardWidth * 15 / 100,
                    CommonGraphics.Render.Height * 55 / 100));
            _cardArea.Add(PlayerPosition.Across,
                new Rectangle(boardLeft + boardWidth * 3 / 10,
                    0,
                    boardWidth * 4 / 10,
                    CommonGraphics.Render.Height * 2 / 10));

            yButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(400, 0, 200, 200));
            yButton.Tint = Color.White;
            // Scale factor used only to place the Y button below, and its caption above, the pile
            // point at 0.65 of the render height. The button itself keeps a fixed scale of 0.3.
            float size = (CommonGraphics.Render.Width * 1.56f / (CommonGraphics.CardSheet.Width * 15f));
            yButton.Scale = 0.3f;
            // The button's x matches the pile's x set in Update: the left area's X less 1/26 of
            // the card sheet width.
            yButton.Location = new Vector2(
                _cardArea[PlayerPosition.Left].X - CommonGraphics.CardSheet.Width / 26,
                CommonGraphics.Render.Height * 0.65f + CommonGraphics.CardSheet.Height * size);

            yLabel = new TextPop("Played\nTrumps", Color.White);
            yLabel.Location = new Vector2(
                yButton.Location.X,
                CommonGraphics.Render.Height * 0.65f - CommonGraphics.CardSheet.Height * size);
            yLabel.Scale = 1.5f;

            // XNA draws components in ascending DrawOrder, so any component with a higher
            // DrawOrder draws over the table.
            DrawOrder = 0;
            base.Initialize();
        }

        protected override void LoadContent() {
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            // Subscribes to the IControl service here, so that service must be registered with the
            // game before content loads.
            AttachToControl();

            base.LoadContent();
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Each frame first applies the buffered card moves, then lays out every hand that changed,
        /// then may start the next match event and pumps the match. Handlers only fill buffers, so
        /// the cards they queue appear on screen at the next Update.
        /// </summary>
        public override void Update(GameTime gameTime) {

            //----- Bucket-brigade loop
            {
                // Seats whose hands gained or lost cards this frame; only these get a new layout.
                List<PlayerPosition> updates = new List<PlayerPosition>();

                // Working copy of the table. Changes go here, and the copy replaces _playedCards
                // after both passes.
                List<PlayingCard> playing = new List<PlayingCard>(_playedCards);

                //add cards and note who gets a reorganization
                foreach (PlayerPosition pos in _additionBuffer.Keys) {
                    // Counting first and then removing exactly that many from the front leaves any
                    // card a handler adds during the pass in the buffer for the next frame.
                    int count = _additionBuffer[pos].Count;

                    if (pos == PlayerPosition.Center) {
                        // Cards joining the table lose any gray or pink tint left from hint mode
                        // or burial.
                        _additionBuffer[pos].ForEach(delegate(PlayingCard card) {
                            card.Tint = Color.White;
                        });
                        // Cards sent to Center are the cards on the table. They join the played list
                        // rather than any hand.
                        playing.AddRange(_additionBuffer[pos].Take(count));
                    } else {

                        //setup player's list if it doesn't already exist
                        if (!_cards.ContainsKey(pos))
                            _cards.Add(pos, new List<PlayingCard>());

                        //add cards (allows the highlighting of this player to happen in the next update)
                        for (int i = 0; i < count; i++) {
                            _cards[pos].Add(_additionBuffer[pos][i]);
                            if (!updates.Contains(pos))
                                updates.Add(pos);
                        }
                    }

                    _additionBuffer[pos].RemoveRange(0, count);
                }

                // One generator supplies all of this frame's pile tilts.
                Random rnd = new Random();

                //reset the trump pile between hands
                if(!_suitCalled && _trumpsPlayed.Count > 0)
                    _trumpsPlayed.Clear();

                //remove cards and reset their value
                foreach (PlayerPosition pos in _deletionBuffer.Keys) {
                    // Same count-then-RemoveRange pattern as the addition pass.
                    int count = _deletionBuffer[pos].Count;

                    if (pos == PlayerPosition.Center) {
                        for (int i = 0; i < count; i++) {
                            // A card removed from Center leaves the table. Trumps among these
                            // cards are moved onto the pile instead.
                            playing.Remove(_deletionBuffer[pos][i]);
                            
                            //is the card a trump?
                            if (Match.LocalMatch.isTrump(_deletionBuffer[pos][i].CardValue, _matchData.Trump)) {
                                _trumpsPlayed.Add(_deletionBuffer[pos][i]);
                                // The pile is re-sorted by rank after each addition. Example:
                                // values 27 and 40 both have key 1, and because OrderBy is stable
                                // they keep their insertion order.
                                _trumpsPlayed = _trumpsPlayed.OrderBy(tp => tp.CardValue % 13).ToList();                                

                                //start animation
                                _deletionBuffer[pos][i].Location = new Vector2(_cardArea[PlayerPosition.Left].X - CommonGraphics.CardSheet.Width / 26,
                                    CommonGraphics.Render.Height * 0.65f);
                                // Tilt between -0.1 and 0.1 radians: NextDouble is in [0, 1), so
                                // 0.5 minus it lies in (-0.5, 0.5] before the 0.2 factor.
                                _deletionBuffer[pos][i].Rotation = (0.5f - (float)rnd.NextDouble()) * 0.2f;
                                // Pile cards use a scale tied to render width over card sheet
                                // width, drawn gray with ShowValue off. Example: a render width of
                                // 1280 and a sheet 1300 wide give 1280 * 13 / 19500 ≈ 0.85.
                                _deletionBuffer[pos][i].Scale = (CommonGraphics.Render.Width * 13) / (CommonGraphics.CardSheet.Width * 15f);
                                _deletionBuffer[pos][i].Tint = Color.LightGray;
                                _deletionBuffer[pos][i].ShowValue = false;
                            }
                        }
                    } else {

                        //only if the player's list exists
                        if (_cards.ContainsKey(pos)) {
                            //remove cards (allows the highlighting of this player to happen in the next update)
                            for (int i = 0; i < count; i++) {
                                // List.Remove does nothing for a card that is not in the hand, yet
                                // the seat is still marked for layout.
                                _cards[pos].Remove(_deletionBuffer[pos][i]);
                                if (!updates.Contains(pos))
                                    updates.Add(pos);
                            }
                        }
                    }

                    _deletionBuffer[pos].RemoveRange(0, count);
                }

                // The table now holds this frame's arrivals minus its departures.
                _playedCards = playing;

                // Clamps the cursor after cards leave the local hand. This needs _cards to already
                // hold a Self entry, which the addition pass fills once cards are dealt.
                if (cursorPosition >= _cards[PlayerPosition.Self].Count)
                    MoveCursorLeft();

                //draw placements for each requested player (pos2cycle)
                foreach (PlayerPosition pos in updates) {
                    // Center, and any seat never dealt to, is skipped.
                    if (_cards.ContainsKey(pos) && _cardArea.ContainsKey(pos)) {
                        Rectangle boundary = _cardArea[pos];

                        //place cards
                        int COMMON_ANGLE_WIDTH = 1;
                        int COMMON_ANGLE_HEIGHT = 0;
                        int commonRadius = 0;
                        float commonRotation = 0f;
                        int span;
                        int buffer;
                        int offsetX;
                        int offsetY;
                        // Side seats stack cards along y; Across and Self stack them along x. span
                        // is 80% of the area's short side, and buffer, two thirds of that, is the
                        // base card step. The offsets center a card on the short side and pad the
                        // long side by half a step. The radius, five times the short side, sets
                        // how strongly the row bows.
                        switch (pos) {
                            case PlayerPosition.Left:
                                COMMON_ANGLE_WIDTH = 0; //how much the x depends on the position in the zone
                                COMMON_ANGLE_HEIGHT = 1; //how much the y depends on the position in the zone
                                span = boundary.Width * 80 / 100;
                                buffer = span * 2 / 3;
                                offsetX = boundary.Width / 2;
                                offsetY = buffer / 2;
                                commonRadius = boundary.Width * 5; //radius
                                // Base rotations in quarter turns are Left 1, Across 2, Right 3
                                // and Self 0, the same values CardsDealt gives new cards, so the
                                // arc tilt is added on top of the seat's facing.
                                commonRotation = MathHelper.PiOver2; //commonality between rotations
                                break;

                            case PlayerPosition.Right:
                                COMMON_ANGLE_WIDTH = 0;
                                COMMON_ANGLE_HEIGHT = 1;
                                span = boundary.Width * 80 / 100;
                                buffer = span * 2 / 3;
                                offsetX = boundary.Width / 2;
                                offsetY = buffer / 2;
                                commonRadius = boundary.Width * 5;
                                commonRotation = MathHelper.PiOver2 + MathHelper.Pi;
                                break;

                            case PlayerPosition.Across:
                                COMMON_ANGLE_WIDTH = 1;
                                COMMON_ANGLE_HEIGHT = 0;
                                span = boundary.Height * 80 / 100;
                                buffer = span * 2 / 3;
                                offsetX = buffer / 2;
                                offsetY = boundary.Height / 2;
                                commonRadius = boundary.Height * 5;
                                commonRotation = MathHelper.Pi;
                                break;

                            case PlayerPosition.Self:
                            default:
                                COMMON_ANGLE_WIDTH = 1;
                                COMMON_ANGLE_HEIGHT = 0;
                                span = boundary.Height * 80 / 100;
                                buffer = span * 2 / 3;
                                offsetX = buffer / 2;
                                offsetY = boundary.Height / 2;
                                commonRadius = boundary.Height * 5;
                                break;
                        }

                        // Length of the area's long side, the room the row must fit in.
                        int totalWidth = boundary.Width * COMMON_ANGLE_WIDTH + boundary.Height * COMMON_ANGLE_HEIGHT;

                        //determine gaps
                        int div = 0;
                        int num = _cards[pos].Count + 1;
                        // Finds the card step. num starts at the hand count plus one and div at 2,
                        // and both grow until totalWidth/num is at least buffer/div. At 1280 by
                        // 720 the Self area gives buffer 76 and totalWidth 384. Six cards give num
                        // 7, where 384/7 = 54 is not below 76/2 = 38, so the step is 38. Thirteen
                        // cards fail at num 14 (27 < 38) and stop at num 15, div 3, step 25.
                        for (div = 2; ((totalWidth / num) < (buffer / div)); num++, div++) ;
                        // Centers a row of num steps on the long side. With step 38 and num 7,
                        // start is 192 - 266/2 = 59, so six Self cards land at x 545 to 735,
                        // centered on 640.
                        int start = (totalWidth / 2) - ((buffer / div) * (num) / 2);
                        int increase = (buffer / div);

                        List<Vector2> locations = new List<Vector2>();

                        //--- Start sorting cards

                        //place trumps first
                        if (pos == PlayerPosition.Self) {
                            // A Suit below zero means no trump is known yet, and the hand is then
                            // sorted by raw value.
                            int trump = _scoreBox.Suit;

                            // Non-trumps use the key CardValue - 52, which is negative for 0 to
                            // 51, and trumps use CardValue % 13, from 0 to 12. Non-trumps
                            // therefore come first by value, and trumps follow by rank toward the
                            // right. Example: an off-trump 5 has key -47 and a trump of value 30
                            // has key 4.
                            _cards[pos] = _cards[pos].OrderBy(c => trump < 0 ? c.CardValue : (Match.LocalMatch.isTrump(c.CardValue, trump) ? (c.CardValue % 13) : c.CardValue - 52)).ToList();
                        }

                        for (int x = 0; x < _cards[pos].Count; x++) {
                            PlayingCard card = _cards[pos][x];

                            //Determine height displacement of the card
                            int heightDisp = 0;
                            // The card under the cursor rises by 5% of the render height, 36
                            // pixels at 720, but only once a suit is called.
                            if (_suitCalled && x == cursorPosition && pos == PlayerPosition.Self) {
                                heightDisp = CommonGraphics.Render.Height * -5 / 100;
                            }

                            //Determine the location of the card
                            Vector2 loc = new Vector2(
                                boundary.X + offsetX + COMMON_ANGLE_WIDTH * (x * increase + start),
                                boundary.Y + offsetY + heightDisp + COMMON_ANGLE_HEIGHT * (x * increase + start));

                            //Determine rotation
                            //rotationed on bottom of card
                            float targetRotation = 0f;
                            if (COMMON_ANGLE_WIDTH > 0) {
                                // Horizontal rows bow toward the screen center. ydir is +1 for a
                                // row above the middle (Across) and -1 for one below it (Self). av
                                // is the circle's height at the area's left edge and nv its height
                                // at the card, so each card shifts by how much higher the circle
                                // stands at its x.
                                int ydir = (CommonGraphics.Render.Height / 2) - (int)loc.Y;
                                ydir /= Math.Abs(ydir);

                                int x1 = boundary.X - (CommonGraphics.Render.Width / 2);
                                int av = (int)Math.Sqrt(commonRadius * commonRadius - x1 * x1);

                                int x2 = (int)loc.X - (CommonGraphics.Render.Width / 2);
                                int nv = (int)Math.Sqrt(commonRadius * commonRadius - x2 * x2);

                                // Example for Self at 1280 by 720: the radius is 720 and the left
                                // edge has x1 = -192, giving av 693. A card at x 640 has nv 720
                                // and moves 27 pixels up; a card at 545 has nv 713 and moves 20.
                                loc.Y += ((nv - av) * ydir);

                                // PiOver2 - acos(x2 / r) equals asin(x2 / r), the circle's tangent
                                // angle at the card, and -ydir flips it for the top row. A Self
                                // card 95 pixels right of center turns by asin(95/720) ≈ 0.13
                                // radians.
                                targetRotation = ((float)(MathHelper.PiOver2 - Math.Acos((float)x2 / (float)commonRadius)) * -ydir);
                            } else if (COMMON_ANGLE_HEIGHT > 0) {
                                // Vertical rows do the same along x. xdir is +1 for the left seat
                                // and -1 for the right seat, so side rows also bow toward the
                                // middle.
                                int xdir = (CommonGraphics.Render.Width / 2) - (int)loc.X;
                                xdir /= Math.Abs(xdir);

                                int y1 = boundary.Y - (CommonGraphics.Render.Height / 2);
                                int av = (int)Math.Sqrt(commonRadius * commonRadius - y1 * y1);

                                int y2 = (int)loc.Y - (CommonGraphics.Render.Height / 2);
                                int nv = (int)Math.Sqrt(commonRadius * commonRadius - y2 * y2);

                                loc.X += ((nv - av) * xdir);

                                targetRotation = ((float)(Math.PI / 2 - Math.Acos((float)y2 / (float)commonRadius)) * xdir);
                            }
                            // BasicEffect takes changes rather than targets, so the wanted
                            // rotation is taken relative to the card's current rotation, just as
                            // the move is loc minus the current location.
                            targetRotation = commonRotation + targetRotation - card.Rotation;

                            //Build animation
                            Effect ani = new BasicEffect(card, 100, new Vector2(loc.X - card.Location.X, loc.Y - card.Location.Y), 1f, targetRotation);
                            // Each layout animation sets the gate back to Waiting when it
                            // finishes.
                            ani.EffectFinished += new EventHandler<EffectFinishedEventArgs>(EffectFinished);

                            Manager.AddAnimation(ani);

                            //adjust for trump highlight
                            loc.Y = loc.Y - heightDisp;

                            // Only the local hand's resting positions are kept. They are stored
                            // without the lift so the cursor moves can drop a card back to them.
                            if (pos == PlayerPosition.Self)
                                locations.Add(loc);
                        }

                        if (pos == PlayerPosition.Self)
                            _originalLocations = locations;
                    }
                }
            }
            //----- End Bucket-brigade loop

            //trigger next animations
            if (_state == UIState.Waiting && !Manager.Animating)
                ProcessNextEvent();

            //process match stuff
            if (_matchData != null) {
                // The match is pumped every frame whether or not an event is running, so match
                // events can queue up while earlier ones animate.
                _matchData.ProcessNextMessage();
                _matchData.ProcessPlayers();
            }

            //play
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            // The default SpriteBatch.Begin draws in call order, so each later call paints over
            // earlier ones and the sequence below is the stacking order.
            _spriteBatch.Begin();

            //Backgrounds
            _spriteBatch.Draw(CommonGraphics.PlaymatTexture, 
                CommonGraphics.Render.Bounds, 
                null, 
                Color.White, 
                0, 
                Vector2.Zero, 
                SpriteEffects.None,
                1f);

            //shine behind animating card
            if (CommonGraphics.HintMode && _playedCards.Count > 0 && _drawShine) {
                // Finds the strongest table card with CompareCards against the trump suit. When
                // two cards are equal, the earlier card stays.
                int winner = 0;

                //Find loading card
                for (int i = 0; i < _playedCards.Count; i++) {
                    if (Match.LocalMatch.CompareCards(_playedCards[i].CardValue, _playedCards[winner].CardValue, _scoreBox.Suit) > 0) {
                        winner = i;
                    }
                }

                int dir = ((int)Math.Round(_playedCards[winner].Rotation / MathHelper.PiOver2) % 4);

                // The strongest card's seat comes from its rotation in quarter turns, with the
                // tilt rounded away. 1 + 2 * dir gives an odd multiple of PI/4: 45° for Self, 135°
                // for Left, 225° for Across and 315° for Right.
                float rot = 1f + 2f * dir;
                // The lead hint texture is drawn at three times its size, with its corner at the
                // screen center, turned by that angle.
                _spriteBatch.Draw(CommonGraphics.LeadHint, new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2), null, Color.White, rot * MathHelper.PiOver4, Vector2.Zero, 3f, SpriteEffects.None, 0f);

            }

            int suit = _scoreBox.Suit;

            //highlight cards that can be played
            if (_drawShine) {
                foreach (PlayingCard pc in _cards[_requestedPosition]) {
                    //shine trumps of asking suit
                    Color tint = Color.SteelBlue;
                    // Yellow marks cards the glow treats as playable: any card when off-suit play
                    // is allowed, every card before a suit exists, values above 51, and trumps.
                    // The rest stay steel blue.
                    if (_allowOff || suit < 0 || pc.CardValue > 51 || Match.LocalMatch.isTrump(pc.CardValue, suit))
                        tint = Color.Yellow;

                    //if hint mode is enabled and there is a hint, paint it red
                    if (pc == suggestion && CommonGraphics.HintMode) {
                        tint = Color.Red;                    
                    }

                    // The glow is centered on the card's location, uses the card's rotation and is
                    // scaled from the card's size, so it sits behind the card drawn later.
                    _spriteBatch.Draw(CommonGraphics.GlowTexture, 
                        pc.Location, 
                        null, 
                        tint,
                        pc.Rotation, 
                        new Vector2(CommonGraphics.GlowTexture.Width / 2, CommonGraphics.GlowTexture.Height / 2),
                        new Vector2(
                            (pc.Texture.Width * (pc.Size.X * 1.5f)) / (CommonGraphics.GlowTexture.Width * 13),
                            (pc.Texture.Height * (pc.Size.Y * 1.5f)) / (CommonGraphics.GlowTexture.Height * 5)),
                        SpriteEffects.None, 
                        0f);
                }
            }
            
            // Each frame resets the asked seat's cards to white with ShowValue off. With hint mode
            // on and the local seat asked, non-trumps are grayed and trumps show their values.
            if (_cards.ContainsKey(_requestedPosition)) {
                foreach (PlayingCard pc in _cards[_requestedPosition]) {
                    pc.Tint = Color.White;
                    pc.ShowValue = false;

                    if (CommonGraphics.HintMode && _requestedPosition == PlayerPosition.Self) {
                        if (!Match.LocalMatch.isTrump(pc.CardValue, suit))
                            pc.Tint = Color.LightGray;
                        else
                            pc.ShowValue = true;
                    }                    
                }
            }

            //cards behind UI items
            foreach (PlayerPosition pos in _cards.Keys) {
                // Hands draw under the table cards, names and pile; null entries are passed over.
                foreach (PlayingCard pc in _cards[pos]) {
                    if(pc != null)
                        pc.Draw(_spriteBatch);
                }
            }

            foreach (PlayingCard pc in _playedCards) {
                pc.Draw(_spriteBatch);
            }
            
            //Player names
            DrawNames();

            //trumps played
            foreach (PlayingCard pc in _trumpsPlayed) {
                // The trump pile draws above the names. The Y button and caption appear only while
                // the pile has cards.
                pc.Draw(_spriteBatch);
            }

            if (_trumpsPlayed.Count > 0) {
                yButton.Draw(_spriteBatch);
                yLabel.Draw(_spriteBatch, CommonGraphics.GameFont);
            }

            //if the player is burying, draw on top of everything else
            if (bury)
                DrawBury();

            //Draw gameover above all else
            if (_gameOver) {
                // The end overlay comes last, so it covers the table and any bury prompt.
                if (!_abandoned)
                    DrawGameComplete();
                else
                    DrawAbandoned();
            }

            _spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws a name tag for each seat when a GetPlayerName delegate is set: light blue for Self
        /// and Across, light pink for Left and Right, each box at alpha 220 of 255. Each box is
        /// half the measured string size, while the text is drawn at 0.4 scale about its own
        /// center, which leaves a margin inside the box.
        /// </summary>
        protected void DrawNames() {
            //only if we hold a reference
            if (GetPlayerName != null) { 
                
                //LIGHT BLUE - Local team
                
                // Bottom name - right side up
                string label = GetPlayerName(PlayerPosition.Self);
                Vector2 size = CommonGraphics.TitleFont.MeasureString(label);
                Rectangle box = new Rectangle(
                        _cardArea[PlayerPosition.Self].X + _cardArea[PlayerPosition.Self].Width / 5,
                        _cardArea[PlayerPosition.Self].Y + _cardArea[PlayerPosition.Self].Height / 2,
                        (int)(size.X * 0.5f),
                        (int)(size.Y * 0.5f)
                    );

                _spriteBatch.Draw(CommonGraphics.ScoreBox,
                    box,
                    new Color((int)Color.LightBlue.R, (int)Color.LightBlue.G, (int)Color.LightBlue.B, 220));

                _spriteBatch.DrawString(CommonGraphics.TitleFont, label,
                    new Vector2(box.X + box.Width / 2, box.Y + box.Height / 2),
                    Color.DarkBlue, 0f, new Vector2(size.X / 2f, size.Y / 2f),
                    0.4f, SpriteEffects.None, 0f);


                //LIGHT PINK - Other team

                // Left name
                label = GetPlayerName(PlayerPosition.Left);
                size = CommonGraphics.TitleFont.MeasureString(label);
                // Side tags are rotated, so width and height swap: the box is half the string's
                // height wide and half its length tall.
                box = new Rectangle(
                        _cardArea[PlayerPosition.Left].X + _cardArea[PlayerPosition.Left].Width / 4,
                        _cardArea[PlayerPosition.Left].Y + _cardArea[PlayerPosition.Left].Height / 5,
                        (int)(size.Y * 0.5f),
                        (int)(size.X * 0.5f)
                    );

                _spriteBatch.Draw(CommonGraphics.ScoreBox,
                    box,
                    new Color((int)Color.LightPink.R, (int)Color.LightPink.G, (int)Color.LightPink.B, 220));

                // The offsets equal half the box's width and height, so the text, turned a quarter
                // turn, is centered in the box.
                _spriteBatch.DrawString(CommonGraphics.TitleFont, label,
                    new Vector2(box.X + ((int)(size.Y * 0.25f)), box.Y + (int)size.X * 0.25f),
                    Color.Firebrick, MathHelper.PiOver2, new Vector2(size.X / 2f, size.Y / 2f),
                    0.4f, SpriteEffects.None, 0f);

                // LIGHT BLUE - Local team

                // Top name
                label = GetPlayerName(PlayerPosition.Across);
                size = CommonGraphics.TitleFont.MeasureString(label);
                // The Across tag sits at 5/8 of its area's width and a third of its height; the
                // text offsets again equal half the box size.
                box = new Rectangle(
                        _cardArea[PlayerPosition.Across].X + _cardArea[PlayerPosition.Across].Width * 5/8,
                        _cardArea[PlayerPosition.Across].Y + _cardArea[PlayerPosition.Across].Height / 3,
                        (int)(size.X * 0.5f),
                        (int)(size.Y * 0.5f)
                    );

                _spriteBatch.Draw(CommonGraphics.ScoreBox,
                    box,
                    new Color((int)Color.LightBlue.R, (int)Color.LightBlue.G, (int)Color.LightBlue.B, 220));

                _spriteBatch.DrawString(CommonGraphics.TitleFont, label,
                    new Vector2(box.X + (int)(size.X * 0.25f), box.Y + (int)(size.Y * 0.25f)),
                    Color.DarkBlue, 0f, new Vector2(size.X / 2f, size.Y / 2f),
                    0.4f, SpriteEffects.None, 0f);

                // LIGHT PINK - Other team

                // Right name
                label = GetPlayerName(PlayerPosition.Right);
                size = CommonGraphics.TitleFont.MeasureString(label);
                // The right tag's top is raised by its own height, so its bottom lands at three
                // quarters of the area. Its text reads turned 270°.
                box = new Rectangle(
                        _cardArea[PlayerPosition.Right].X + _cardArea[PlayerPosition.Right].Width / 2,
                        _cardArea[PlayerPosition.Right].Y + _cardArea[PlayerPosition.Right].Height * 3 / 4 - (int)(size.X * 0.5f),
                        (int)(size.Y * 0.5f),
                        (int)(size.X * 0.5f)
                    );

                _spriteBatch.Draw(CommonGraphics.ScoreBox,
                    box,
                    new Color((int)Color.LightPink.R, (int)Color.LightPink.G, (int)Color.LightPink.B, 220));

                _spriteBatch.DrawString(CommonGraphics.TitleFont, label,
                    new Vector2(box.X + (int)(size.Y * 0.25f), box.Y + (int)(size.X * 0.25f)),
                    Color.Firebrick, MathHelper.ToRadians(270), new Vector2(size.X / 2f, size.Y / 2f),
                    0.4f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Full-screen prompt while burying. It dims the table, asks for hand size minus six cards
        /// and redraws the local hand and its glows above the dimming. Example: nine cards in hand
        /// ask for three.
        /// </summary>
        protected void DrawBury() {
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);
            int bc = (_cards[PlayerPosition.Self].Count - 6);
            string text = string.Format("You currently have too many cards\nPlease select {0} to bury", bc);

            Vector2 size = CommonGraphics.TitleFont.MeasureString(text);
            _spriteBatch.DrawString(CommonGraphics.TitleFont, text, new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 5), Color.White, 0f, new Vector2(size.X / 2f, 0f), 1f, SpriteEffects.None, 0f);

            string instructions = "Press A to select or deselect a card";
            Vector2 asize = CommonGraphics.GameFont.MeasureString(instructions);
            _spriteBatch.DrawString(CommonGraphics.GameFont, instructions, new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2), Color.White, 0f, new Vector2(asize.X / 2f, 0f), 1.5f, SpriteEffects.None, 0f);

            string press = "Press ";
            Vector2 psize = CommonGraphics.GameFont.MeasureString(press);
            // Recolors the A inside the centered line. The line's left edge is the center minus
            // 1.5 times half its width, and the width of "Press " at scale 1.5 moves to the
            // letter, which is drawn again in green on top.
            _spriteBatch.DrawString(CommonGraphics.GameFont, "A", new Vector2((CommonGraphics.Render.Width / 2) - (asize.X / 2f * 1.5f) + (psize.X * 1.5f), CommonGraphics.Render.Height / 2), new Color(0f, 1f, 0f), 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0f);

            //if allowed number is entered, draw additional instructions
            if (bc == toBury.Count) {
                instructions = "Press X to bury these cards";
                asize = CommonGraphics.GameFont.MeasureString(instructions);
                _spriteBatch.DrawString(CommonGraphics.GameFont, instructions, new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2 + (asize.Y * 3f)), Color.White, 0f, new Vector2(asize.X / 2f, 0f), 1.5f, SpriteEffects.None, 0f);
                _spriteBatch.DrawString(CommonGraphics.GameFont, "X", new Vector2((CommonGraphics.Render.Width / 2) - (asize.X / 2f * 1.5f) + (psize.X * 1.5f), CommonGraphics.Render.Height / 2 + (asize.Y * 3f)), Color.SkyBlue, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0f);
            }
            //highlight cards that can be played
            foreach (PlayingCard pc in _cards[PlayerPosition.Self]) {

                // Chosen cards glow red and are tinted pink; the rest glow steel blue and are
                // tinted white.
                Color tint = (toBury.Contains(pc) ? Color.Red : Color.SteelBlue);

                pc.Tint = (toBury.Contains(pc) ? new Color(1f, .5f, .5f) : Color.White);

                _spriteBatch.Draw(CommonGraphics.GlowTexture,
                    pc.Location,
                    null,
                    tint,
                    pc.Rotation,
                    new Vector2(CommonGraphics.GlowTexture.Width / 2, CommonGraphics.GlowTexture.Height / 2),
                    new Vector2(
                        (pc.Texture.Width * (pc.Size.X * 1.5f)) / (CommonGraphics.GlowTexture.Width * 13),
                        (pc.Texture.Height * (pc.Size.Y * 1.5f)) / (CommonGraphics.GlowTexture.Height * 5)),
                    SpriteEffects.None,
                    0f);
            }

            // The hand is drawn again here, after the shadow and glows, so it sits above the
            // dimming.
            foreach (PlayingCard pc in _cards[PlayerPosition.Self]) {
                pc.Draw(_spriteBatch);
            }
        }

        /// <summary>
        /// Final score screen: the local team's total in green after a win and red after a loss,
        /// the other team's total in the opposite color and smaller, then the Press A line that
        /// Confirm answers.
        /// </summary>
        protected void DrawGameComplete() {
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);

            if (_winPop != null)
                _winPop.Draw(_spriteBatch, CommonGraphics.TitleFont);

            Vector2 size = CommonGraphics.TitleFont.MeasureString("Final Score");
            // Lines are stacked below the center by multiples of the measured line height.
            _spriteBatch.DrawString(CommonGraphics.TitleFont, "Final Score", new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2), new Color(0f, .8f, 1f), 0f, new Vector2(size.X / 2f, size.Y / 2f), 1f, SpriteEffects.None, 0f);

            string points = string.Format("Your Team {0}", _scoreBox.LocalTeamTotal);
            size = CommonGraphics.TitleFont.MeasureString(points);

            Color winColor = new Color(.2f, 1f, .2f), loseColor = new Color(1f, .0f, .0f);
            Color usColor = _didWin ? winColor : loseColor;

            _spriteBatch.DrawString(CommonGraphics.TitleFont, points,
                new Vector2(CommonGraphics.Render.Width / 2, (CommonGraphics.Render.Height / 2) + (size.Y * 0.75f)),
                usColor, 0f, new Vector2(size.X / 2f, size.Y / 2f), 0.75f, SpriteEffects.None, 0f);

            points = string.Format("Their Team {0}", _scoreBox.OtherTeamTotal);
            size = CommonGraphics.TitleFont.MeasureString(points);

            Color themColor = _didWin ? loseColor : winColor;

            _spriteBatch.DrawString(CommonGraphics.TitleFont, points, new Vector2(CommonGraphics.Render.Width / 2, (CommonGraphics.Render.Height / 2) + (size.Y * 1.35f)), themColor, 0f, new Vector2(size.X / 2f, size.Y / 2f), 0.6f, SpriteEffects.None, 0f);

            size = CommonGraphics.TitleFont.MeasureString("Press A");
            _spriteBatch.DrawString(CommonGraphics.TitleFont, "Press A", new Vector2(CommonGraphics.Render.Width / 2, (CommonGraphics.Render.Height / 2) + (size.Y * 3f)), Color.White, 0f, new Vector2(size.X / 2f, size.Y / 2f), 1f, SpriteEffects.None, 0f);
        }
        
        /// <summary>
        /// Message shown when the host is lost. Confirm then leaves the game the same way as after
        /// a normal finish.
        /// </summary>
        protected void DrawAbandoned() {
            //Gray out
            _spriteBatch.Draw(CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black);

            //Draw message
            string main = "Connection to host lost";
            string sub = "Press A to return to the main menu";

            Vector2 mainSize = CommonGraphics.TitleFont.MeasureString(main);
            _spriteBatch.DrawString(CommonGraphics.TitleFont, main, new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2), Color.White, 0f, new Vector2(mainSize.X / 2f, mainSize.Y / 2), 1f, SpriteEffects.None, 0f);

            Vector2 subSize = CommonGraphics.TitleFont.MeasureString(sub);
            _spriteBatch.DrawString(CommonGraphics.TitleFont, sub, new Vector2(CommonGraphics.Render.Width / 2, (CommonGraphics.Render.Height / 2) + mainSize.Y), Color.White, 0f, new Vector2(subSize.X / 2f, subSize.Y / 2f), 0.6f, SpriteEffects.None, 0f);
        }
        #endregion

        #region Moving and paging
        /// <summary>
        /// Every seat and Center get an empty list in both buffers up front. The handlers' wait
        /// loops on ContainsKey therefore find their key at once, and Update can index any seat's
        /// buffer.
        /// </summary>
        protected void CreateBuffers() {

             _additionBuffer = new Dictionary<PlayerPosition, List<PlayingCard>>();
             _deletionBuffer = new Dictionary<PlayerPosition, List<PlayingCard>>();

             lock (_additionBuffer) {
                 _additionBuffer.Add(PlayerPosition.Self, new List<PlayingCard>());
                 _additionBuffer.Add(PlayerPosition.Across, new List<PlayingCard>());
                 _additionBuffer.Add(PlayerPosition.Left, new List<PlayingCard>());
                 _additionBuffer.Add(PlayerPosition.Right, new List<PlayingCard>());
                 _additionBuffer.Add(PlayerPosition.Center, new List<PlayingCard>());
             }

             lock (_deletionBuffer) {
                 _deletionBuffer.Add(PlayerPosition.Self, new List<PlayingCard>());
                 _deletionBuffer.Add(PlayerPosition.Across, new List<PlayingCard>());
                 _deletionBuffer.Add(PlayerPosition.Left, new List<PlayingCard>());
                 _deletionBuffer.Add(PlayerPosition.Right, new List<PlayingCard>());
                 _deletionBuffer.Add(PlayerPosition.Center, new List<PlayingCard>());
             }
        }

        /// <summary>
        /// Drops the current card back to its resting height, steps the cursor left and lifts the
        /// new card by a twentieth of the render height, 36 pixels at 720. Moves are relative to
        /// _originalLocations, so a card moves only the difference from where it stands. The range
        /// checks skip the animation for an index outside the hand.
        /// </summary>
        protected void MoveCursorLeft() {
            float height = CommonGraphics.Render.Height / 20f;
            List<PlayingCard> hand = _cards[PlayerPosition.Self];
            // Needs an earlier layout of the local hand, because _originalLocations comes from
            // Update.
            if (hand.Count > 0 && _originalLocations.Count > 0) {
                if(0 <= cursorPosition && cursorPosition < hand.Count) {
                    Effect back = new BasicEffect(hand[cursorPosition], 100, new Vector2(0, _originalLocations[cursorPosition].Y - hand[cursorPosition].Location.Y), 1f, 0f);
                    Manager.AddAnimation(back);
                }

                cursorPosition--;

                if (0 <= cursorPosition && cursorPosition < hand.Count) {
                    Effect forward = new BasicEffect(hand[cursorPosition], 100, new Vector2(0, _originalLocations[cursorPosition].Y - height - hand[cursorPosition].Location.Y), 1f, 0f);
                    Manager.AddAnimation(forward);
                }
            }
        }
        /// <summary>
        /// Mirror of MoveCursorLeft. Here the lift uses integer division, which gives the same
        /// value whenever the render height is a multiple of 20.
        /// </summary>
        protected void MoveCursorRight() {
            float height = CommonGraphics.Render.Height / 20;
            List<PlayingCard> hand = _cards[PlayerPosition.Self];
            if (hand.Count > 0 && _originalLocations.Count > 0) {
                if (0 <= cursorPosition && cursorPosition < hand.Count) {
                    Effect back = new BasicEffect(hand[cursorPosition], 100, new Vector2(0, _originalLocations[cursorPosition].Y - hand[cursorPosition].Location.Y), 1f, 0f);
                    Manager.AddAnimation(back);
                }

                cursorPosition++;

                if (0 <= cursorPosition && cursorPosition < hand.Count) {
                    Effect forward = new BasicEffect(hand[cursorPosition], 100, new Vector2(0, _originalLocations[cursorPosition].Y - height - hand[cursorPosition].Location.Y), 1f, 0f);
                    Manager.AddAnimation(forward);
                }
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Starts at most one event per call. _state turns Running before the worker starts, and
        /// Update only calls this while Waiting with no animation, which keeps the events in order.
        /// </summary>
        protected void ProcessNextEvent() {
            lock (_eventQueue) {
                if (_eventQueue.Count > 0) {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(receiver_DoWork);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(receiver_Completed);
                    _state = UIState.Running;
                    // The event is dequeued under the lock and handed to the worker as its
                    // argument, which DoWork reads from e.Argument.
                    worker.RunWorkerAsync(_eventQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and dispatches on the argument's exact type, so a subclass of
        /// one of these types matches nothing. An unmatched or null argument does nothing. The
        /// handlers below run on this worker, not inside Update.
        /// </summary>
        private void receiver_DoWork(object sender, DoWorkEventArgs e) {

            // Each animation's EffectFinished and the worker's completion both set _state back
            // to Waiting.
            if (e.Argument != null) {
                Type t = e.Argument.GetType();
                if (t == typeof(PlayerRegisteredEventArgs)) {
                    PlayerRegistered((PlayerRegisteredEventArgs)e.Argument);
                } else if (t == typeof(BidRequestedEventArgs)) {
                    BidRequested((BidRequestedEventArgs)e.Argument);
                } else if (t == typeof(BidPlacedEventArgs)) {
                    BidResponse((BidPlacedEventArgs)e.Argument);
                } else if (t == typeof(SuitRequestedEventArgs)) {
                    SuitRequested((SuitRequestedEventArgs)e.Argument);
                } else if (t == typeof(SuitCalledEventArgs)) {
                    SuitCalled((SuitCalledEventArgs)e.Argument);
                } else if (t == typeof(CardsDealtEventArgs)) {
                    CardsDealt((CardsDealtEventArgs)e.Argument);
                } else if (t == typeof(CardsCulledEventArgs)) {
                    CardsCulled((CardsCulledEventArgs)e.Argument);
                } else if (t == typeof(CardPlayedEventArgs)) {
                    CardPlayed((CardPlayedEventArgs)e.Argument);
                } else if (t == typeof(RoundPointsEventArgs)) {
                    RoundCompleted((RoundPointsEventArgs)e.Argument);
                } else if (t == typeof(TotalPointsEventArgs)) {
                    HandCompleted((TotalPointsEventArgs)e.Argument);
                } else if (t == typeof(PlayerOutEventArgs)) {
                    PlayerOut((PlayerOutEventArgs)e.Argument);
                } else if (t == typeof(GameCompleteEventArgs)) {
                    GameComplete((GameCompleteEventArgs)e.Argument);
                } else if (t == typeof(GameAbandoned)) {
                    AbandonGame();
                } else if (t == typeof(CardRequestedEventArgs)) {
                    NoteRequest((CardRequestedEventArgs)e.Argument);
                } else if (t == typeof(BuryRequestEventArgs)) {
                    BuryRequest((BuryRequestEventArgs)e.Argument);
                } else if (t == typeof(BuryEventArgs)) { 
                    NoteBury((BuryEventArgs)e.Argument);                
                }
            }
        }

        /// <summary>
        /// Completion returns the gate to Waiting even while animations the handler started are
        /// running. Update still waits for Manager.Animating to clear before the next event.
        /// </summary>
        private void receiver_Completed(object sender, RunWorkerCompletedEventArgs e) { _state = UIState.Waiting; }

        /// <summary>
        /// Registration changes nothing on the table.
        /// </summary>
        public void PlayerRegistered(PlayerRegisteredEventArgs e) { }

        /// <summary>
        /// The first request of a hand creates the dialog from the match's bid order and names,
        /// takes the controller away from the table and subscribes to bid selection. Later requests
        /// reuse the dialog and only update the bidder and limits.
        /// </summary>
        protected void BidRequested(BidRequestedEventArgs e) {            

            if (_dialog == null) {
                DetachFromControl();
                _dialog = new BidSuitDialog(Game, _matchData.GetBidOrder(), _matchData.GetPlayerNames());
                _dialog.LocalCards = _cards[PlayerPosition.Self];
                // The color list starts with the local team's colors when OurTeam is true, and
                // with the other team's otherwise.
                _dialog.TeamColors = (e.OurTeam ? new Color[] { Color.LightBlue, Color.LightPink, Color.SkyBlue, Color.Salmon } : new Color[] { Color.LightPink, Color.LightBlue, Color.Salmon, Color.SkyBlue });

                if (!Game.Components.Contains(_dialog)) {
                    _dialog.BidSelected += new EventHandler<BidSelectedEventArgs>(BidSelected);
                    // BidPlacedHandler is attached as it stands now, so later subscriptions to
                    // BidPlaced do not reach this dialog. BidSelected removes both handlers on the
                    // first choice. Delegate lists are immutable, so that removal does not cut
                    // short the call already in progress, and the outside handler still receives
                    // that bid.
                    _dialog.BidSelected += BidPlacedHandler;
                    Game.Components.Add(_dialog);
                }
            }

            _dialog.CurrentBidder = e.Target;

            // The test fails when e.Target comes earlier in bid order than the stored bidder,
            // whom the setter then keeps.
            if (_dialog.CurrentBidder == e.Target) {
                _dialog.AceDeuce = _matchData.AceDeuce(e.Target);
                _dialog.Minimum = e.Minimum;
                _dialog.CanPass = e.CanPass;
            }

            // CanBid is set on every request, even when the bidder check above leaves the other
            // settings unchanged.
            _dialog.CanBid = e.CanBid;
        }

        protected void BidResponse(BidPlacedEventArgs e) {
            // Bids that arrive with no dialog open are not shown.
            if (_dialog != null)
                _dialog.AddBid(e.Bidder, e.Bid);
        }

        /// <summary>
        /// Offers only suits for which the local hand holds both CardValue i*13 and 12 + i*13; for
        /// i = 1 those are 13 and 25. The suit handlers are subscribed here and removed again by
        /// SuitSelected after the first pick. Nothing happens while no dialog is open.
        /// </summary>
        protected void SuitRequested(SuitRequestedEventArgs e) {
            if (_dialog != null) {
                List<int> availableSuits = new List<int>();

                for(int i = 0; i < 4; i++) {
                    if ((_cards[PlayerPosition.Self].Count(c => c.CardValue == i * 13 || c.CardValue == 12 + i * 13)) == 2)
                        availableSuits.Add(i);
                }

                _dialog.CanCallSuit = true;
                _dialog.AllowedSuits = availableSuits;

                _dialog.SuitSelected += new EventHandler<SuitSelectedEventArgs>(SuitSelected);
                _dialog.SuitSelected += SuitPlacedHandler;
            }
        }

        /// <summary>
        /// Ends bidding: the dialog goes away and _suitCalled turns on. The controller returns to
        /// the table unless the game is paused (Enabled false); in that case unpausing reattaches
        /// it.
        /// </summary>
        protected void SuitCalled(SuitCalledEventArgs e) {
            Game.Components.Remove(_dialog);
            _dialog = null;

            _suitCalled = true;

            if (Enabled) {
                AttachToControl();
            }

            // The bid counts as the local team's when Self or Across won it.
            _scoreBox.YourBid = ((e.HighBidder == PlayerPosition.Self || e.HighBidder == PlayerPosition.Across) ? true : false);
            // Bids below 14 show as they are. From 14 on, the shown value doubles per step: 14
            // shows 14, 15 shows 28 and 16 shows 56.
            _scoreBox.Bid = (e.HighBid < 14 ? e.HighBid : ((int)Math.Pow(2, e.HighBid - 14) * 14));
            // From here on, the score box's Suit drives hand sorting, glows and hints.
            _scoreBox.Suit = e.Suit;
        }

        /// <summary>
        /// Adds newly dealt cards for one seat to the addition buffer. Other seats get value-52
        /// cards, and the local seat gets the real values.
        /// </summary>
        protected void CardsDealt(CardsDealtEventArgs e) {
            // This trump test uses the match's Trump, not the score box's Suit.
            bool trump = (e.CardsDealt.Count(cd => Match.LocalMatch.isTrump(cd, _matchData.Trump)) > 0);
            //check for sitting out
            if (_suitCalled && _cards[e.CardsLocation].Count == e.NewHandSize && !trump)
                return;

            // NewHandSize is read when the deal reaches this seat, so a hand that has shrunk since
            // (the dealer buried) can be below what is shown; then nothing is added.
            int distribute = Math.Max(0, e.NewHandSize - _cards[e.CardsLocation].Count);

            // For other seats the extra values are dropped from the front, keeping the last
            // distribute values. Example: three dealt with one slot free leaves only the third.
            // The local seat keeps every value dealt.
            if(e.CardsDealt.Count > distribute
                && e.CardsLocation != PlayerPosition.Self)
                e.CardsDealt.RemoveRange(0, e.CardsDealt.Count - distribute);

            CommonSounds.Play("CardSlide");
            Rectangle boundary = _cardArea[e.CardsLocation];

            int DISP_AXIS_WIDTH = 0;
            int DISP_AXIS_HEIGHT = 0;
            int totalWidth;
            int buffer;
            float rotation;
            // Facing in quarter turns and the short-side span for each seat, matching the layout
            // in Update.
            switch (e.CardsLocation) {
                case PlayerPosition.Left:
                    DISP_AXIS_HEIGHT = 1;
                    rotation = 1f;
                    totalWidth = boundary.Width * 80 / 100;
                    buffer = totalWidth * 2 / 3;
                    break;

                case PlayerPosition.Right:
                    DISP_AXIS_HEIGHT = 1;
                    rotation = 3f;
                    totalWidth = boundary.Width * 80 / 100;
                    buffer = totalWidth * 2 / 3;
                    break;

                case PlayerPosition.Across:
                    DISP_AXIS_WIDTH = 1;
                    rotation = 2f;
                    totalWidth = boundary.Height * 80 / 100;
                    buffer = totalWidth * 2 / 3;
                    break;

                case PlayerPosition.Self:
                default:
                    DISP_AXIS_WIDTH = 1;
                    rotation = 0f;
                    totalWidth = boundary.Height * 80 / 100;
                    buffer = totalWidth * 2 / 3;
                    break;
            }

            // Card scale is five times the short-side span over the card sheet height, so each
            // seat's cards are sized to its area.
            float handScale = (float)(totalWidth * 5) / (float)CommonGraphics.CardSheet.Height;

            foreach (int cd in e.CardsDealt) {
                PlayingCard pc = new PlayingCard(CommonGraphics.CardSheet, (e.CardsLocation == PlayerPosition.Self ? cd : 52));
                pc.Scale = handScale;
                // Facing in quarter turns is Self 0, Left 1, Across 2 and Right 3. RoundCompleted,
                // Draw and the hints read a card's seat back from this rotation.
                pc.Rotation = rotation * MathHelper.PiOver2;

                // New cards start at the screen center. Update's layout moves them relative to
                // their current location, so they animate out to the hand.
                pc.Location = new Vector2(CommonGraphics.Render.Bounds.Center.X, CommonGraphics.Render.Bounds.Center.Y);

                //while the key doesn't exist
                while (!_additionBuffer.ContainsKey(e.CardsLocation));
                // Cards are added to the buffer rather than the hand, and Update applies them at
                // its next pass.
                _additionBuffer[e.CardsLocation].Add(pc);
            }
        }

        /// <summary>
        /// Queues hand cards for removal without any animation.
        /// </summary>
        protected void CardsCulled(CardsCulledEventArgs e) {
            //while the key doesn't exist
            while (!_deletionBuffer.ContainsKey(e.PlayerCulled));

            // How many cards to take from another seat: three when that seat is the dealer with a
            // culled hand under six, otherwise the hand's current count minus the culled size.
            // Example: nine shown and six kept removes three.
            int count = ((e.IsDealer && e.CulledHand.Count < 6) ? 3 : _cards[e.PlayerCulled].Count - e.CulledHand.Count);
            
            //random removal if not local player
            if (e.PlayerCulled != PlayerPosition.Self) {
                // For other seats, the first count cards in the list are taken.
                for (int a = 0; a < count; a++) {
                    _deletionBuffer[e.PlayerCulled].Add(_cards[e.PlayerCulled][a]);
                }

            //removal based on culled hand if local player
            } else {
                // The local hand drops each card whose value is not in CulledHand, so count is not
                // used here.
                _deletionBuffer[e.PlayerCulled].AddRange(_cards[e.PlayerCulled].Where(pc => !e.CulledHand.Contains(pc.CardValue)));
            }
        }

        /// <summary>
        /// Moves the played card from its seat to the table through both buffers and animates it
        /// toward the center. For another seat, the last value-52 card in its hand becomes the
        /// played card. For the local seat the card is looked up by value, and SingleOrDefault
        /// throws if the hand holds two cards with that value. A card that cannot be found is not
        /// shown as played.
        /// </summary>
        protected void CardPlayed(CardPlayedEventArgs e) {
            PlayingCard playedCard;
            //if it's not from the local player, map placeholder card to the played card
            if (e.Player != PlayerPosition.Self) {
                playedCard = _cards[e.Player].LastOrDefault(pc => pc.CardValue == 52);
                
                if(playedCard != null)
                    playedCard.CardValue = e.CardPlayed;

            //for players with actual cards, play the card specified
            } else {
                playedCard = _cards[e.Player].SingleOrDefault(pc => pc.CardValue == e.CardPlayed);                
            }

            if (playedCard != null) {
                CommonSounds.Play("PlayCard");

                while (!_deletionBuffer.ContainsKey(e.Player) || !_additionBuffer.ContainsKey(PlayerPosition.Center)) ;
                
                playedCard.Tint = Color.White;

                // Trumps show their value on the table.
                if (Match.LocalMatch.isTrump(playedCard.CardValue, _scoreBox.Suit))
                    playedCard.ShowValue = true;
                
                // The removal from the seat and the addition to Center are both applied at the
                // next Update, so the card changes lists within one pass.
                _deletionBuffer[e.Player].Add(playedCard);
                _additionBuffer[PlayerPosition.Center].Add(playedCard);

                //find played card offset compensation
                float xdir = 1f;
                float ydir = 1f;
                // Cards stop short of the center along the axis toward their seat, which keeps the
                // four plays apart. A Self card at y 648 on a 720-high screen moves by (360 - 648)
                // * 0.8 ≈ -230 and stops near 418, 58 pixels below center.
                if (e.Player == PlayerPosition.Across || e.Player == PlayerPosition.Self) {
                    ydir = .8f;
                } else if (e.Player == PlayerPosition.Left || e.Player == PlayerPosition.Right) {
                    xdir = .8f;
                }

                //build animation
                Random r = new Random();
                // Rotation change between -0.5 and 0.5 radians.
                float tilt = (float)r.NextDouble() - .5f;
                Effect pull = new BasicEffect(playedCard, 300, new Vector2((CommonGraphics.Render.Bounds.Center.X - playedCard.Location.X) * xdir, (CommonGraphics.Render.Bounds.Center.Y - playedCard.Location.Y) * ydir), 1.25f, tilt);
                pull.EffectFinished += new EventHandler<EffectFinishedEventArgs>(EffectFinished);

                Manager.AddAnimation(pull);
            }
        }

        /// <summary>
        /// Ends a trick: it hides the turn glow, updates the hand scores and sends each table card
        /// to a seat's area while the card fades. When a fade finishes, ClearPlayedCard queues the
        /// card for removal from Center, and Update then moves any trump among those cards onto the
        /// pile.
        /// </summary>
        protected void RoundCompleted(RoundPointsEventArgs e) {
            _drawShine = false;

            // The gain sound plays only when the local team's hand score rose.
            if (e.YourTeamPoints - _scoreBox.LocalTeamHandScore > 0)
                CommonSounds.Play("GainPoints");

            _scoreBox.LocalTeamHandScore = e.YourTeamPoints;
            _scoreBox.OtherTeamHandScore = e.OtherTeamPoints;


            Dictionary<PlayerPosition, float> originMap = new Dictionary<PlayerPosition, float>();

            // Final facing for cards sent to each seat, matching the deal rotations.
            originMap.Add(PlayerPosition.Self, 0f);
            originMap.Add(PlayerPosition.Across, (float)Math.PI);
            originMap.Add(PlayerPosition.Left, (float)Math.PI / 2);
            originMap.Add(PlayerPosition.Right, ((float)Math.PI / 2) * 3);

            // Indexed by quarter turns: 0 Self, 1 Left, 2 Across, 3 Right.
            PlayerPosition[] poses = new PlayerPosition[] { PlayerPosition.Self, PlayerPosition.Left, PlayerPosition.Across, PlayerPosition.Right };

            foreach (PlayingCard pc in _playedCards) {
                PlayerPosition dest = e.Winner;
                
                //check for joker
                if (pc.CardValue % 13 == 0 && Match.LocalMatch.isTrump(pc.CardValue, _matchData.Trump)) {
                    // A joker-rank trump (rank 0) goes back to the player who played it. That
                    // player is worked out from its rotation, 0 to 3 quarter turns mapping to
                    // Self, Left, Across, Right. The other cards go to the trick winner.
                    int dir = ((int)Math.Round(pc.Rotation / MathHelper.PiOver2) % 4);

                    dest = poses[dir];
                }

                Rectangle boundary = _cardArea[dest];

                // Move from the card's location to the center of the destination area.
                Vector2 disp = new Vector2(boundary.Center.X - pc.Location.X, _cardArea[dest].Center.Y - pc.Location.Y);

                float cardRotation = pc.Rotation % (MathHelper.TwoPi);

                // Rotation change to the destination facing, after the card's rotation is reduced
                // modulo 2π. Example: a Left card at π/2 + 0.3 going to Self turns by -(π/2 +
                // 0.3).
                float rot = originMap[dest] - cardRotation;

                // The move is shorter than the fade (500 against 750), so the card reaches the
                // area before it has fully faded.
                Effect toBase = new BasicEffect(pc, 500, disp, 0.5f, rot);
                toBase.EffectFinished += new EventHandler<EffectFinishedEventArgs>(EffectFinished);
                Manager.AddAnimation(toBase);

                Effect fadeOut = new FadeEffect(pc, 750, new Color(0, 0, 0, 0));
                fadeOut.EffectFinished += new EventHandler<EffectFinishedEventArgs>(EffectFinished);
                // Only the fade removes the card, through ClearPlayedCard.
                fadeOut.EffectFinished += new EventHandler<EffectFinishedEventArgs>(ClearPlayedCard);
                Manager.AddAnimation(fadeOut);
            }
        }

        /// <summary>
        /// Queues the faded card for removal from the table.
        /// </summary>
        protected void ClearPlayedCard(object sender, EffectFinishedEventArgs e) {
            while (!_deletionBuffer.ContainsKey(PlayerPosition.Center)) ;
            _deletionBuffer[PlayerPosition.Center].Add(e.EffectTarget as PlayingCard);
        }

        /// <summary>
        /// Updates the totals with a gain or loss sound, ends the hand by clearing _suitCalled and
        /// queues every card in every hand for removal. The bid display then returns to zero.
        /// </summary>
        protected void HandCompleted(TotalPointsEventArgs e) {
            if (e.YourTeamPoints - _scoreBox.LocalTeamTotal > 0)
                CommonSounds.Play("GainPoints");
            else if (e.YourTeamPoints - _scoreBox.LocalTeamTotal < 0)
                CommonSounds.Play("LosePoints");

            _scoreBox.LocalTeamTotal = e.YourTeamPoints;
            _scoreBox.OtherTeamTotal = e.OtherTeamPoints;

            _suitCalled = false;
            foreach (PlayerPosition pp in _cards.Keys) {
                //while the key doesn't exist
                while (!_deletionBuffer.ContainsKey(pp));
                // Every card in every hand is queued for deletion so the next deal starts empty.
                // _suitCalled is cleared first, so the trump pile resets on the next update.
                _deletionBuffer[pp].AddRange(_cards[pp]);
            }

            _scoreBox.Bid = 0;
        }

        /// <summary>
        /// Fades out every card of a seat that is out, and each fade's end queues its card for
        /// removal through ClearCardFromHand. The out-of-cards sound plays only for the local seat,
        /// and only if that seat had cards to fade.
        /// </summary>
        protected void PlayerOut(PlayerOutEventArgs e) {
            
            bool animationsTriggered = false;

            foreach (PlayingCard pc in _cards[e.Position]) {
                Effect noCards = new FadeEffect(pc, 500, new Color(0, 0, 0, 0));
                noCards.EffectFinished += new EventHandler<EffectFinishedEventArgs>(EffectFinished);
                noCards.EffectFinished += new EventHandler<EffectFinishedEventArgs>(ClearCardFromHand);
                Manager.AddAnimation(noCards);
                animationsTriggered = true;
            }

            if (e.Position == PlayerPosition.Self) {
                if (animationsTriggered) {
                    CommonSounds.Play("OutOfCards");
                }
            }
        }

        /// <summary>
        /// Records the result, plays the win or loss sound and builds the caption near the top.
        /// _gameOver then switches Draw to the final score screen.
        /// </summary>
        protected void GameComplete(GameCompleteEventArgs e) {
            _didWin = e.YourTeamWin;

            if (_didWin) {
                CommonSounds.Play("Win");
            } else {
                CommonSounds.Play("Lose");
            }

            _winPop = (_didWin) ? new TextPop("You Won", new Color(.2f, 1f, .2f)) : new TextPop("You Lost", Color.Red);            
            _winPop.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 10);
            _winPop.Scale = 1.5f;

            _gameOver = true;
        }

        /// <summary>
        /// Marks the game over and abandoned, removes an open bid dialog found by its exact type,
        /// and reattaches the controller so Confirm can leave.
        /// </summary>
        protected void AbandonGame() {
            _gameOver = true;
            _abandoned = true;

            IGameComponent comp = Game.Components.FirstOrDefault(gc => gc.GetType() == typeof(BidSuitDialog));
            if (comp != null)
                Game.Components.Remove(comp);

            AttachToControl();
        }

        /// <summary>
        /// Records whose turn it is and, for the local seat with cards, picks a suggestion by fixed
        /// rules. It returns at the first rule that yields a card, and suggestion stays null when
        /// none does. Below, a card's rank means CardValue % 13.
        /// </summary>
        protected void NoteRequest(CardRequestedEventArgs e) {
            _requestedPosition = e.Player;
            _allowOff = e.AllowOff;
            _drawShine = true;
            suggestion = null;

            if (_requestedPosition == PlayerPosition.Self && _cards.ContainsKey(PlayerPosition.Self) && _cards[PlayerPosition.Self].Count > 0) {
                //calculate trump min and max, and offsuit right
                int start = (_scoreBox.Suit ) * 13;
                // start is the first value of the trump suit and rj the first value of the suit
                // two away. Example: Suit 1 gives start 13 and rj 39.
                int rj = ((_scoreBox.Suit + 2) % 4) * 13;

                // Trump order from high to low: ranks 12 down to 3 of the trump suit, then rank 3
                // of the suit two away, then ranks 2, 1 and 0. For Suit 1 this is 25, 24 … 16, 42,
                // 15, 14, 13.
                List<int> order = new List<int>() {
                    12 + start, 11 + start, 10 + start, 9 + start, 8 + start, 7 + start, 6 + start,
                    5 + start, 4 + start, 3 + start, 3 + rj,
                    2 + start, 1 + start, start };

                //remove any cards that don't show up
                foreach(PlayingCard trmp in _trumpsPlayed) {
                    // With the pile's trumps removed, order[0] and order[1] are the two highest
                    // trumps not yet on the pile.
                    order.Remove(trmp.CardValue);
                }

                //stash possibles as hints
                PlayingCard hint = _cards[PlayerPosition.Self].Where(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit)).OrderBy(pc => pc.Location.X).FirstOrDefault();
                // hint is the leftmost trump by screen x and htrump the rightmost; ltrump is the
                // leftmost trump whose rank is not 3. Screen x after layout follows the sort order
                // in Update.
                PlayingCard ltrump = _cards[PlayerPosition.Self].Where(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit) && pc.CardValue % 13 != 3).OrderBy(pc => pc.Location.X).FirstOrDefault();
                PlayingCard htrump = _cards[PlayerPosition.Self].Where(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit)).OrderBy(pc => pc.Location.X).LastOrDefault();
                // off is the first non-trump in list order, and jtrump is the first trump of rank
                // 3.
                PlayingCard off = _cards[PlayerPosition.Self].Where(pc => !Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit)).FirstOrDefault();
                PlayingCard jtrump = _cards[PlayerPosition.Self].Where(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit) && pc.CardValue % 13 == 3).FirstOrDefault();

                // Highest-ranked trump on the table. When ranks are equal, the later card in table
                // order is taken.
                PlayingCard mltrump = _playedCards.Where(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit)).OrderBy(pc => pc.CardValue % 13).LastOrDefault();

                // This is the card played from the Across seat, found by its rotation of two
                // quarter turns.
                PlayingCard mrtrump = _playedCards.Where(pc => (int)Math.Round(pc.Rotation / MathHelper.PiOver2) % 4 == 2).FirstOrDefault();

                //----- Hints selection
                if (_playedCards.Count < 1) {
                    //Lead from trump
                    if (htrump != null) {
                        //jack
                        if (order[0] == htrump.CardValue
                            || order[1] == htrump.CardValue) {
                            // When leading, the rightmost trump is played only if it is one of the
                            // two top unseen trumps. Otherwise the choice falls to an off-suit
                            // card if allowed, then ltrump, then hint.
                            suggestion = htrump;
                            return;
                        }
                    }

                    //lead from offsuit
                    if (off != null && _allowOff) {
                        suggestion = off;
                        return;
                    }

                    //jokers are reserved
                    if (ltrump != null) {
                        suggestion = ltrump;
                        return;
                    }

                    if (hint != null) {
                        suggestion = hint;
                        return;
                    }
                //Play from played
                } else {
                    //if a joker got played, no decision is required
                    if (_playedCards.Count(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit) && pc.CardValue % 13 == 3) > 0) {
                        // A rank-3 trump is on the table. If the best table trump came from
                        // Across, overtake with htrump only while fewer than three cards are down,
                        // htrump beats that card and Left still holds cards; otherwise fall back
                        // to off-suit, then ltrump, then hint.
                        if (mltrump == mrtrump) {
                            if (_playedCards.Count < 3
                                && htrump != null
                                && (Match.LocalMatch.CompareCards(htrump.CardValue, mltrump.CardValue, _scoreBox.Suit) > 0)
                                && _cards.ContainsKey(PlayerPosition.Left)
                                && _cards[PlayerPosition.Left].Count > 0) {
                                suggestion = htrump;
                                return;
                            } else if (_allowOff && off != null) {
                                suggestion = off;
                                return;
                            } else if (ltrump != null) {
                                suggestion = ltrump;
                                return;
                            } else if (hint != null) {
                                suggestion = hint;
                                return;
                            }
                        } else {
                            // The best table trump did not come from Across: overtake when htrump
                            // beats it, otherwise use the same fallbacks.
                            if (htrump != null && (Match.LocalMatch.CompareCards(htrump.CardValue, mltrump.CardValue, _scoreBox.Suit) > 0)) {
                                suggestion = htrump;
                                return;
                            } else if (_allowOff && off != null) {
                                suggestion = off;
                                return;
                            } else if (ltrump != null) {
                                suggestion = ltrump;
                                return;
                            } else if (hint != null) {
                                suggestion = hint;
                                return;
                            }
                        }
                    //Didn't have a joker?  Oh well...
                    } else {
                        //dummy has some satisfaction
                        if (mrtrump != null && mrtrump == mltrump) {
                            //play jack if it hasn't exploded yet
                            if (order[0] == mrtrump.CardValue
                                || order[1] == mrtrump.CardValue) {
                                // Across holds the best table trump and it is one of the two top
                                // unseen trumps: play a rank-3 trump if held, otherwise off-suit,
                                // otherwise hint.
                                if (jtrump != null) {
                                    suggestion = jtrump;
                                    return;
                                } else if (_allowOff && off != null) {
                                    suggestion = off;
                                    return;
                                } else if (hint != null) {
                                    suggestion = hint;
                                    return;
                                }
                            }
                        }


                        //Nothing has hit the table yet...
                        if (_playedCards.Count(pc => Match.LocalMatch.isTrump(pc.CardValue, _scoreBox.Suit)) == 0) {
                            //Does the player have a jack?
                            if (order.Count(t => t % 13 == 3) > 0) {
                                //do they have a joker? - check the next location...
                                if (_cards.ContainsKey(PlayerPosition.Left) && _cards[PlayerPosition.Left].Count > 0) {
                                    // No trump is on the table yet, a rank-3 value is still unseen
                                    // and Left holds cards. If Left has not played (no table card
                                    // at one quarter turn), play htrump when Across has played or
                                    // has no cards left; otherwise off-suit, ltrump, then hint.
                                    if (_playedCards.Count(pc => (int)Math.Round(pc.Rotation / MathHelper.PiOver2) % 4 == 1) == 0) {
                                        //rail the joker...
                                        if (htrump != null && (mrtrump != null || (_cards.ContainsKey(PlayerPosition.Across) && _cards[PlayerPosition.Across].Count == 0))) {
                                            suggestion = htrump;
                                            return;
                                        }

                                        if (_allowOff && off != null) {
                                            suggestion = off;
                                            return;
                                        }

                                        //play security trump; don't waste the jack...
                                        if (ltrump != null) {
                                            suggestion = ltrump;
                                            return;
                                        }

                                        if (hint != null) {
                                            suggestion = hint;
                                            return;
                                        }
                                    } else {
                                        // Left has already played: a rank-3 trump first, then
                                        // off-suit, then hint.
                                        if (jtrump != null) {
                                            suggestion = jtrump;
                                            return;
                                        }

                                        if (_allowOff && off != null) {
                                            suggestion = off;
                                            return;
                                        }

                                        if (hint != null) {
                                            suggestion = hint;
                                            return;
                                        }
                                    }
                                } else {
                                    // Left has no cards: the same order as when Left has already
                                    // played.
                                    if (jtrump != null) {
                                        suggestion = jtrump;
                                        return;
                                    }
                                    if (_allowOff && off != null) {
                                        suggestion = off;
                                        return;
                                    }

                                    if (hint != null) {
                                        suggestion = hint;
                                        return;
                                    }
                                }
                            }
                        }

                        // Fallback when the rules above in this branch pick nothing: off-suit when
                        // allowed, then ltrump, then hint.
                        if (_allowOff && off != null) {
                            suggestion = off;
                            return;
                        } else if (ltrump != null) {
                            suggestion = ltrump;
                            return;
                        } else if (hint != null) {
                            suggestion = hint;
                            return;
                        }
                    }                
                }
                //----- End Hint Selection
            }
        }

        /// <summary>
        /// Starts burial. Draw shows the bury overlay, Confirm toggles cards, and X is subscribed
        /// so a full selection can be sent.
        /// </summary>
        protected void BuryRequest(BuryRequestEventArgs e) {
            bury = true;
            toBury = new List<PlayingCard>();

            IControl control = ((IControl)Game.Services.GetService(typeof(IControl)));
            control.XPressed += new EventHandler(XPressed);
        }

        /// <summary>
        /// Shows buried cards going to the table. Another seat's first cards take the buried values
        /// and a pink tint, up to the smaller of the two counts. The local seat's cards are found
        /// by value, and missing ones are skipped. Each card goes through both buffers and slides
        /// half way to the center, fanned out around the middle card.
        /// </summary>
        protected void NoteBury(BuryEventArgs e) {
            List<PlayingCard> pcs = new List<PlayingCard>();
            if (e.Player != PlayerPosition.Self) {
                for (int i = 0; i < e.Buried.Count && i < _cards[e.Player].Count; i++) {
                    _cards[e.Player][i].Tint = new Color(1f, 0.5f, 0.5f);
                    _cards[e.Player][i].CardValue = e.Buried[i];
                    pcs.Add(_cards[e.Player][i]);
                }
            } else {
                for (int i = 0; i < e.Buried.Count; i++) {
                    PlayingCard pc = _cards[e.Player].SingleOrDefault(p => p.CardValue == e.Buried[i]);
                    if (pc != null)
                        pcs.Add(pc);
                }
            }

            // Fan offsets count from -start steps. With three cards start is 1, so the offsets are
            // -1, 0 and +1 steps, each 0.375/13 of the scaled texture width.
            int start = pcs.Count / 2;
            for (int i = 0; i < pcs.Count; i++) {
                PlayingCard pc = pcs[i];
                while (!_deletionBuffer.ContainsKey(e.Player) || !_additionBuffer.ContainsKey(PlayerPosition.Center)) ;

                _deletionBuffer[e.Player].Add(pc);
                _additionBuffer[PlayerPosition.Center].Add(pc);

                //find played card offset compensation
                float xdir = 1f;
                float ydir = 1f;
                float xdisp = 0;
                float ydisp = 0;
                // Self and Across fan along x and move half the vertical distance; Left and Right
                // fan along y and move half the horizontal distance.
                if (e.Player == PlayerPosition.Across || e.Player == PlayerPosition.Self) {
                    xdisp = pc.Texture.Width * pc.Scale * .375f / 13 * (i - start);
                    ydir = .5f;
                } else if (e.Player == PlayerPosition.Left || e.Player == PlayerPosition.Right) {
                    ydisp = pc.Texture.Width * pc.Scale * .375f / 13 * (i - start);
                    xdir = .5f;
                }

                //build animation
                Random r = new Random();
                float tilt = (float)r.NextDouble() - .5f;
                Effect pull = new BasicEffect(pc, 200, new Vector2((CommonGraphics.Render.Bounds.Center.X - pc.Location.X) * xdir + xdisp, (CommonGraphics.Render.Bounds.Center.Y - pc.Location.Y) * ydir + ydisp), 0.75f, tilt);
                pull.EffectFinished += new EventHandler<EffectFinishedEventArgs>(EffectFinished);

                Manager.AddAnimation(pull);
            }
        }

        /// <summary>
        /// Queues the faded card for removal from whichever hand holds it.
        /// </summary>
        protected void ClearCardFromHand(object sender, EffectFinishedEventArgs e) {
            foreach (PlayerPosition pp in _cards.Keys) {
                if (_cards[pp].Contains(e.EffectTarget as PlayingCard)) {
                    //while the key doesn't exist
                    while (!_deletionBuffer.ContainsKey(pp)) ;
                    _deletionBuffer[pp].Add(e.EffectTarget as PlayingCard);
                }
            }
        }

        /// <summary>
        /// Each effect subscribed here returns the gate to Waiting when it finishes, so the next
        /// event starts once Manager.Animating is also clear.
        /// </summary>
        protected void EffectFinished(object sender, EventArgs e) {
            _state = UIState.Waiting;
        }

        /// <summary>
        /// Entry point for match events. It only enqueues, under the same lock ProcessNextEvent
        /// takes, and Update shows the events one at a time in arrival order.
        /// </summary>
        public void UIEvent(object sender, EventArgs e) {
            lock (_eventQueue) {
                _eventQueue.Enqueue(e);
            }
        }
        #endregion

        #region Properties for events and delegates
        /// <summary>
        /// Supplies seat names for DrawNames; while it is null, no names are drawn.
        /// </summary>
        public GetPlayerNameDelegate GetPlayerName { get; set; }

        public event EventHandler<BidSelectedEventArgs> BidPlaced {
            add { BidPlacedHandler += value; }
            remove { BidPlacedHandler -= value; }
        }

        public event EventHandler<SuitSelectedEventArgs> SuitPlaced {
            add { SuitPlacedHandler += value; }
            remove { SuitPlacedHandler -= value; }
        }

        /// <summary>
        /// Raised from Confirm with the value of the card under the cursor.
        /// </summary>
        public event EventHandler<CardSelectedEventArgs> CardSelected {
            add { CardSelectedHandler += value; }
            remove { CardSelectedHandler -= value; }
        }

        /// <summary>
        /// Raised from X with the values of the chosen cards.
        /// </summary>
        public event EventHandler<BuryCardsSelectedEventArgs> BuryCardsSelected {
            add { BuryCardsSelectedHandler += value; }
            remove { BuryCardsSelectedHandler -= value; }
        }

        /// <summary>
        /// After the dialog's first bid choice, unsubscribes this handler and the outside handler.
        /// </summary>
        protected void BidSelected(object sender, BidSelectedEventArgs e) {
            _dialog.BidSelected -= new EventHandler<BidSelectedEventArgs>(BidSelected);
            _dialog.BidSelected -= BidPlacedHandler;
        }

        /// <summary>
        /// After the first suit choice, unsubscribes this handler and the outside handler.
        /// </summary>
        protected void SuitSelected(object sender, SuitSelectedEventArgs e) {
            _dialog.SuitSelected -= new EventHandler<SuitSelectedEventArgs>(SuitSelected);
            _dialog.SuitSelected -= SuitPlacedHandler;
        }
        #endregion

        #region Input catching
        private void control_LeftPressed(object sender, EventArgs e) {
            // Left moves only from index 1 upward, while enabled and before the game is over.
            if (Enabled && cursorPosition > 0 && !_gameOver) {
                MoveCursorLeft();
            }
        }

        private void control_RightPressed(object sender, EventArgs e) {
            List<PlayingCard> hand = _cards[PlayerPosition.Self];
            // Right moves only while a card lies to the right of the cursor.
            if (Enabled && cursorPosition < hand.Count - 1 && !_gameOver) {
                MoveCursorRight();
            }
        }

        private void control_DownPressed(object sender, EventArgs e) { }

        private void control_UpPressed(object sender, EventArgs e) { }

        /// <summary>
        /// During burial, toggles the card under the cursor: it is added while fewer than the
        /// required number are chosen and it is not already chosen, and otherwise removed, which
        /// does nothing for an unchosen card once the count is full. Outside burial, sends the
        /// cursor card's value, but not while cards animate.
        /// </summary>
        private void control_ConfirmPressed(object sender, EventArgs e) {

            if (bury) {
                int bc = (_cards[PlayerPosition.Self].Count - 6);

                if (toBury.Count < bc && !toBury.Contains(_cards[PlayerPosition.Self][cursorPosition])) {
                    toBury.Add(_cards[PlayerPosition.Self][cursorPosition]);
                } else {
                    toBury.Remove(_cards[PlayerPosition.Self][cursorPosition]);
                }
            } else {
                if (Enabled 
                    && CardSelectedHandler != null 
                    && !Manager.Animating
                    && 0 <= cursorPosition && cursorPosition < _cards[PlayerPosition.Self].Count) {

                    int card = _cards[PlayerPosition.Self][cursorPosition].CardValue;
                    CardSelectedHandler(this, new CardSelectedEventArgs(card));
                }
            }

            // After the game ends in trial mode, the table and score box leave and a TrialBump
            // takes over; GameOver is not raised.
            if (_gameOver && Guide.IsTrialMode) {
                DetachFromControl();
                Game.Components.Remove(_scoreBox);
                Game.Components.Remove(this);

                TrialBump tb = new TrialBump(Game);
                Game.Components.Add(tb);

                return;
            }

            // Otherwise, once the game is over, input and the score box are released and GameOver
            // reports whether the game was abandoned. This component is not removed here.
            if (Enabled && _gameOver && GameOver != null) {
                DetachFromControl();
                Game.Components.Remove(_scoreBox);
                GameOver(this, new GameOverEventArgs(_abandoned));
            }
        }

        /// <summary>
        /// Toggles pause. With no Pause component present, it detaches input, adds a Pause wired
        /// back to this method for unpausing, and disables this component, so XNA stops calling its
        /// Update and no events are shown or match pumped. Otherwise the pause is removed and input
        /// and updates resume.
        /// </summary>
        private void control_PausePressed(object sender, EventArgs e) {
            Pause pause = (Pause)Game.Components.FirstOrDefault(c => c.GetType() == typeof(Pause));
            if (pause == null) {
                DetachFromControl();
                pause = new Pause(Game);
                pause.UnPause += new EventHandler(control_PausePressed);
                Game.Components.Add(pause);

                Enabled = false;
            } else {
                pause.UnPause -= new EventHandler(control_PausePressed);
                Game.Components.Remove(pause);

                AttachToControl();
                Enabled = true;
            }
        }

        /// <summary>
        /// Sends the burial only when exactly hand size minus six cards are chosen and someone
        /// listens. bury then turns off, which ends the overlay and Confirm's toggling.
        /// </summary>
        private void XPressed(object sender, EventArgs e) {
            int bc = (_cards[PlayerPosition.Self].Count - 6);

            if (bury) {
                if (BuryCardsSelectedHandler != null && toBury.Count == bc) {
                    bury = false;
                    List<int> values = new List<int>();
                    toBury.ForEach(delegate(PlayingCard card) { values.Add(card.CardValue); });
                    BuryCardsSelectedHandler(this, new BuryCardsSelectedEventArgs(values));
                }
            }
        }

        /// <summary>
        /// While Y is held, every input except YReleased is unsubscribed, and the first press fans
        /// the pile out in a row. triggered keeps repeated press events from restarting the fan.
        /// </summary>
        private void YPressed(object sender, EventArgs e) {
            IControl control = ((IControl)Game.Services.GetService(typeof(IControl)));
            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed);
            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.RightPressed -= new EventHandler(control_RightPressed);
            control.DownPressed -= new EventHandler(control_DownPressed);
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.PausePressed -= new EventHandler(control_PausePressed);
            control.XPressed -= new EventHandler(XPressed);
            control.YPressed -= new EventHandler(YPressed);

            if (!triggered) {
                triggered = true;

                //place trumps played...
                for (int i = 0; i < _trumpsPlayed.Count; i++) {
                    // Fan positions step by a twentieth of the card sheet width from the left
                    // area's x, at two thirds of the render height.
                    Vector2 loc = new Vector2(
                        _cardArea[PlayerPosition.Left].X + i * CommonGraphics.CardSheet.Width / 20,
                        CommonGraphics.Render.Height * 0.66667f);

                    Effect pile = new BasicEffect(_trumpsPlayed[i], 100, new Vector2(loc.X - _trumpsPlayed[i].Location.X, loc.Y - _trumpsPlayed[i].Location.Y), 1f, 0f);
                    Manager.AddAnimation(pile);
                }
            }
        }

        /// <summary>
        /// True between a Y press that fanned the pile and the matching release.
        /// </summary>
        bool triggered = false;

        /// <summary>
        /// Restores the input handlers, with X only while burying, and slides every pile card back
        /// to the pile point used in Update.
        /// </summary>
        private void YReleased(object sender, EventArgs e) {
            IControl control = ((IControl)Game.Services.GetService(typeof(IControl)));
            control.ConfirmPressed += new EventHandler(control_ConfirmPressed);
            control.LeftPressed += new EventHandler(control_LeftPressed);
            control.RightPressed += new EventHandler(control_RightPressed);
            control.DownPressed += new EventHandler(control_DownPressed);
            control.UpPressed += new EventHandler(control_UpPressed);
            control.PausePressed += new EventHandler(control_PausePressed);
            if (bury)
                control.XPressed += new EventHandler(XPressed);
            control.YPressed += new EventHandler(YPressed);

            triggered = false;
            //return trumps to the pile...
            for (int i = 0; i < _trumpsPlayed.Count; i++) {
                Vector2 loc = new Vector2(
                    _cardArea[PlayerPosition.Left].X - CommonGraphics.CardSheet.Width / 26,
                    CommonGraphics.Render.Height * 0.65f);

                Effect pile = new BasicEffect(_trumpsPlayed[i], 100, new Vector2(loc.X - _trumpsPlayed[i].Location.X, loc.Y - _trumpsPlayed[i].Location.Y), 1f, 0f);
                Manager.AddAnimation(pile);
            }
        }

        /// <summary>
        /// Registers this component with the match through AttachUIEvents; Update pumps the match
        /// only after this call.
        /// </summary>
        public void AttachMatch(IMatch match) {
            _matchData = match;
            _matchData.AttachUIEvents(this);
        }

        /// <summary>
        /// Each handler is removed before it is added. Delegates made from the same method and
        /// instance compare equal, so repeated attaches leave one subscription each. X is attached
        /// only while burying.
        /// </summary>
        protected void AttachToControl() {
            IControl control = ((IControl)Game.Services.GetService(typeof(IControl)));
            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed);
            control.ConfirmPressed += new EventHandler(control_ConfirmPressed);
            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.LeftPressed += new EventHandler(control_LeftPressed);
            control.RightPressed -= new EventHandler(control_RightPressed);
            control.RightPressed += new EventHandler(control_RightPressed);
            control.DownPressed -= new EventHandler(control_DownPressed);
            control.DownPressed += new EventHandler(control_DownPressed);
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.UpPressed += new EventHandler(control_UpPressed);
            control.PausePressed -= new EventHandler(control_PausePressed);
            control.PausePressed += new EventHandler(control_PausePressed);
            if (bury) {
                control.XPressed -= new EventHandler(XPressed);
                control.XPressed += new EventHandler(XPressed);
            }
            control.YPressed -= new EventHandler(YPressed);
            control.YPressed += new EventHandler(YPressed);
            control.YReleased -= new EventHandler(YReleased);
            control.YReleased += new EventHandler(YReleased);
        }

        /// <summary>
        /// Removes every input handler, including YReleased, which AttachToControl adds and
        /// YPressed leaves in place.
        /// </summary>
        public void DetachFromControl() {
            IControl control = ((IControl)Game.Services.GetService(typeof(IControl)));
            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed);
            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.RightPressed -= new EventHandler(control_RightPressed);
            control.DownPressed -= new EventHandler(control_DownPressed);
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.PausePressed -= new EventHandler(control_PausePressed);
            control.XPressed -= new EventHandler(XPressed);
            control.YPressed -= new EventHandler(YPressed);
            control.YReleased -= new EventHandler(YReleased);
        }
        #endregion
    }
}
