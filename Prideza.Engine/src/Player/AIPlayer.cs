using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Prideza.Engine.Match;
using Prideza.Events;
using Prideza.Network;
using Prideza.Network.HostMessages;
using Prideza.Network.PlayerMessages;

namespace Prideza.Engine.Player
{
    /// <summary>
    /// This class encapsulates an AI agent.
    /// </summary>
    public class AIPlayer : IPlayer
    {
        #region Backing Fields

        /// <summary>
        /// The unique Guid of this player
        /// </summary>
        private Guid _id;

        /// <summary>
        /// A reference to the IPlayer to this player's left
        /// </summary>
        private IPlayer _left;

        /// <summary>
        /// A reference to the player's hand (list of cards).
        /// </summary>
        private List<int> _hand;

        /// <summary>
        /// A reference to the last card this player played.
        /// </summary>
        private List<int> _currentPlay;

        /// <summary>
        /// The team to which the player belongs
        /// </summary>
        private int _team;

        /// <summary>
        /// The player's nickname
        /// </summary>
        private string _name;

        /// <summary>
        /// The suit this player has declared trump
        /// </summary>
        private int _suit;

        /// <summary>
        /// The seat this player has occupied.
        /// </summary>
        private SeatPrivacy _seat;

        /// <summary>
        /// A reference to this player's match.
        /// </summary>
        private IMatch _match;

        /// <summary>
        /// Dispatch queue for incoming messages.
        /// </summary>
        private Queue<Message> _eventQueue;

        /// <summary>
        /// Running flag for this agent.
        /// </summary>
        private RunState _currentRunState;

        /// <summary>
        /// ID of the player placing the highest bid.
        /// </summary>
        private Guid _currentHighBidder;

        /// <summary>
        /// Value of the highest bid so far.
        /// </summary>
        private int _currentHighBid;

        /// <summary>
        /// Players that have gone out when playing hand.
        /// </summary>
        private Dictionary<PlayerPosition, bool> _playerOut;

        /// <summary>
        /// Number of cards that players have left.
        /// </summary>
        private Dictionary<PlayerPosition, int> _cardsLeft;
        
        /// <summary>
        /// Cards played this round.
        /// </summary>
        private Dictionary<PlayerPosition, int> _playedThisRound;

        /// <summary>
        /// Cards played this hand.
        /// </summary>
        private List<int> _playedThisHand;

        /// <summary>
        /// Trump not yet played.
        /// </summary>
        private List<int> _trumpsLeft;

        #endregion

        #region IPlayer Members

        /// <summary>
        /// Gets or sets the player's unique guid.
        /// </summary>
        public Guid Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>The left.</value>
        public IPlayer Left { get { return _left; } set { _left = value; } }

        /// <summary>
        /// Gets or sets the Hand.
        /// </summary>
        /// <value>The hand.</value>
        public List<int> Hand 
        { 
            get 
            { 
                // The list is created on first read, so Hand is never null to callers unless it is
                // set to null.
                if (_hand == null)
                {
                    _hand = new List<int>();
                }
                return _hand; 
            } 
            set 
            { 
                _hand = value; 
            } 
        }

        /// <summary>
        /// Gets or sets the current play.
        /// </summary>
        /// <value>The current play.</value>
        public List<int> CurrentPlay { get { return _currentPlay; } set { _currentPlay = value; } }

        /// <summary>
        /// Gets or sets the team.
        /// </summary>
        /// <value>The team.</value>
        public int Team { get { return _team; } set { _team = value; } }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Gets or sets the trump suit.
        /// </summary>
        /// <value>The suit.</value>
        public int Suit { get { return _suit; } set { _suit = value; } }

        /// <summary>
        /// Queue the message for this agent.
        /// </summary>
        /// <param name="outgoingMessage">The outgoing message.</param>
        public void SendMessage(Message outgoingMessage)
        {
            // Messages sent to the agent go through the same queue as received ones, so both are
            // handled by the background worker.
            ReceiveMessage(outgoingMessage);
        }

        /// <summary>
        /// Queue an incoming message for processing.
        /// </summary>
        /// <param name="incomingMessage">The incoming message.</param>
        public void ReceiveMessage(Message incomingMessage)
        {
            lock (_eventQueue)
            {
                _eventQueue.Enqueue(incomingMessage);
            }
        }

        /// <summary>
        /// This is a function to call to emulate threading to the agent.
        /// </summary>
        public void ProcessNextMessage()
        {
            // Only one message is handled at a time. A new worker starts only after
            // receiver_Completed has set Waiting again, so the caller must keep calling this to
            // drain the queue.
            lock (_eventQueue)
            {
                if (_eventQueue.Count > 0 && _currentRunState == RunState.Waiting)
                {
                    // Start new thread
                    BackgroundWorker eventProcessor = new BackgroundWorker();
                    eventProcessor.DoWork += new DoWorkEventHandler(receiver_DoWork);
                    eventProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(receiver_Completed);
                    _currentRunState = RunState.Running;
                    eventProcessor.RunWorkerAsync(_eventQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Once background receiver thread is done, return to normal execution mode.
        /// </summary>
        private void receiver_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion also covers a handler that threw. The state returns to Waiting, so the
            // queue keeps draining after a failed message.
            _currentRunState = RunState.Waiting;
        }

        /// <summary>
        /// Event Handling for incoming messages.
        /// </summary>
        private void receiver_DoWork(object sender, DoWorkEventArgs e)
        {
            Message message = (Message)e.Argument;
            switch (message.MessageType)
            {
                case MessageType.HostBidRequest:
                    MakeBid((HostBidRequestMessage)message);
                    break;
                case MessageType.HostBury:
                    NoteBury((HostBuryMessage)message);
                    break;
                case MessageType.HostBuryRequest:
                    BuryCards((HostBuryRequestMessage)message);
                    break;
                case MessageType.HostCullHand:
                    NoteCull((HostCullHandMessage)message);
                    break;
                case MessageType.HostHandPoints:
                    NoteHandOver((HostHandPointsMessage)message);
                    break;
                case MessageType.HostHighBid:
                    NoteBid((HostHighBidMessage)message);
                    break;
                case MessageType.HostPlayCard:
                    NotePlayedCard((HostPlayCardMessage)message);
                    break;
                case MessageType.HostPlayerOut:
                    NotePlayerOut((HostPlayerOutMessage)message);
                    break;
                case MessageType.HostPlayRequest:
                    GetCard((HostPlayRequestMessage)message);
                    break;
                case MessageType.HostRoundPoints:
                    NoteRoundOver((HostRoundPointsMessage)message);
                    break;
                case MessageType.HostSuit:
                    SetSuit((HostSuitMessage)message);
                    break;
                case MessageType.HostSuitRequest:
                    GetSuit((HostSuitRequestMessage)message);
                    break;
                default:
                    break;
            }

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the player's seat in the match.
        /// </summary>
        /// <value>The seat.</value>
        public SeatPrivacy Seat { get { return _seat; } set { _seat = value; } }

        /// <summary>
        /// Gets or sets the player's match.
        /// </summary>
        /// <value>The match.</value>
        public IMatch Match { get { return _match; } set { _match = value; } }

        #endregion

        #region Construction and Initialization

        public AIPlayer(IMatch match)
        {
            _match = match;
            _id = Guid.NewGuid();
            _eventQueue = new Queue<Message>();
            _playerOut = new Dictionary<PlayerPosition,bool>();
            _cardsLeft = new Dictionary<PlayerPosition,int>();
            _playedThisRound = new Dictionary<PlayerPosition, int>();
            _playedThisHand = new List<int>();
            _currentRunState = RunState.Waiting;
            // ChangeName reads _match, so the match must be assigned before this call and must not
            // be null.
            ChangeName();
        }

        #endregion

        #region Sending Messages

        /// <summary>
        /// Bid or pass when asked.
        /// </summary>
        protected void MakeBid(HostBidRequestMessage bidMessage)
        {
            // -1 is the pass value sent when no bid is made.
            int bid = -1;
            if (bidMessage.Id == this.Id)
            {
                // Check if I should pass
                if (bidMessage.CanPass)
                {
                    // Don't bid if I'm giving to my partner
                    if (_currentHighBidder != this.Left.Left.Id && bidMessage.Minimum > -1)
                    {
                        // Calculate 'best' hand
                        List<int> best = BestHand();

                        // Calculate minimum permissible bid
                        List<int> suitBias = new List<int>();
                        // The list pairs two thresholds per bid level, but only the even slots are
                        // ever read by the index formula. The odd slots and the final 200 are
                        // never selected.
                        suitBias.Add(19);   // 7
                        suitBias.Add(39);   // 7
                        suitBias.Add(35);   // 8
                        suitBias.Add(50);   // 8
                        suitBias.Add(44);   // 9
                        suitBias.Add(60);   // 9
                        suitBias.Add(55);   // 10
                        suitBias.Add(70);   // 10
                        suitBias.Add(60);   // 11
                        suitBias.Add(75);   // 11
                        suitBias.Add(70);   // 12
                        suitBias.Add(85);   // 12
                        suitBias.Add(80);   // 13
                        suitBias.Add(95);   // 13
                        suitBias.Add(90);   // 14
                        suitBias.Add(200);  // Max, well before 18...just in case

                        // Minimum bids from 7 to 13 map to even slots of suitBias: a minimum of 9
                        // gives (9 - 7) * 2 = 4, which holds 44. A minimum of 14 or more maps to
                        // slot 14 (value 90). A minimum below 7 keeps the first slot.
                        int suitIndex = (bidMessage.Minimum < 14) ? Math.Max(bidMessage.Minimum - 7, 0) * 2 : 14;
                        int minimum = suitBias[suitIndex];
                        
                        // Check if bid is acceptable
                        if (best[1] >= minimum)
                        {
                            bid = bidMessage.Minimum;
                        }
                    }
                }
                else
                {
                    // When passing is not allowed, the agent is forced to take the minimum bid
                    // whatever its hand is worth.
                    bid = bidMessage.Minimum;
                }

                // I'm thinking
                Thread.Sleep(1250);

                // Make Bid
                PlayerBidMessage response = new PlayerBidMessage(this.Id, bid);
                Match.SendMessage(response);
            }            
        }

        /// <summary>
        /// Note the cards buried by other players.
        /// </summary>
        protected void NoteBury(HostBuryMessage buryMessage)
        {
            PlayerPosition relative = GetPosition(buryMessage.Player);
            if (!_cardsLeft.ContainsKey(relative))
            {
                // 6 is the hand size after the bury. BuryCards also uses it as the number of cards
                // to keep.
                _cardsLeft.Add(relative, 6);
            }
            else
            {
                _cardsLeft[relative] = 6;
            }
            foreach (int card in buryMessage.Buried)
            {
                // Unlike NotePlayedCard, this does not test for null. A bury message arriving
                // before SetSuit would throw.
                _trumpsLeft.Remove(card);
            }
        }

        /// <summary>
        /// Chose which cards to bury after lead.
        /// </summary>
        protected void BuryCards(HostBuryRequestMessage buryRequest)
        {
            if (buryRequest.Player == this.Id)
            {
                // Calculate preference order of the buries
                int[] preference = { 8, 0, 1, 12, 2, 3, 4, 5, 9, 10, 6, 7, 11 };
                List<int> cardsToBury = new List<int>();

                // Order by cards to bury and take
                int burySize = Hand.Count - 6;
                // The cards whose rank comes first in the preference table are buried, Hand.Count
                // - 6 of them. With six or fewer cards in hand, Take gets zero or a negative
                // number and nothing is buried.
                IEnumerable<int> topPreference = Hand.OrderBy(h => preference[h % 13]).Take(burySize);
                cardsToBury.AddRange(topPreference);

                // Send Off
                PlayerBuryMessage response = new PlayerBuryMessage(this.Id, cardsToBury);
                Match.SendMessage(response);
            }
        }

        /// <summary>
        /// What position is this player to me?
        /// </summary>
        protected PlayerPosition GetPosition(Guid targetId)
        {
            // The seat is worked out by walking the Left links. Any id that matches none of the
            // three others, including this agent's own id, is reported as Self.
            if (targetId == Left.Id)
            {
                return PlayerPosition.Left;
            }
            else if (targetId == Left.Left.Id)
            {
                return PlayerPosition.Across;
            }
            else if (targetId == Left.Left.Left.Id)
            {
                return PlayerPosition.Right;
            }
            else
            {
                return PlayerPosition.Self;
            }
        }

        /// <summary>
        /// Take note of the culled hand size.
        /// </summary>
        /// <param name="cullMessage">The cull message.</param>
        protected void NoteCull(HostCullHandMessage cullMessage)
        {
            PlayerPosition relative = GetPosition(cullMessage.CulledId);
            if (!_cardsLeft.ContainsKey(relative))
            {
                // A dealer's count is recorded as 6 whatever the culled hand holds.
                _cardsLeft.Add(relative, (cullMessage.IsDealer ? 6 : cullMessage.CulledHand.Count));
            }
            else
            {
                _cardsLeft[relative] = (cullMessage.IsDealer ? 6 : cullMessage.CulledHand.Count);
            }
        }

        /// <summary>
        /// Take note of new hand.
        /// </summary>
        protected void NoteHandOver(HostHandPointsMessage handMessage)
        {
            // Only the hand's played list is cleared. _trumpsLeft and _cardsLeft are rebuilt later
            // by SetSuit and the cull and bury notes.
            _playedThisHand.Clear();
        }

        /// <summary>
        /// Take note of the state of the bidding process.
        /// </summary>
        /// <param name="bidMessage">The bid message.</param>
        protected void NoteBid(HostHighBidMessage bidMessage)
        {
            if (bidMessage.BidValue > _currentHighBid)
            {
                _currentHighBid = bidMessage.BidValue;
                _currentHighBidder = bidMessage.FromPlayer;
            }
        }

        /// <summary>
        /// Take note of a played card.
        /// </summary>
        /// <param name="playCardMessage">The play card message.</param>
        protected void NotePlayedCard(HostPlayCardMessage playCardMessage)
        {
            PlayerPosition relative = GetPosition(playCardMessage.Player);
            // Only the first card from each relative seat per round is kept. A later card from the
            // same seat is ignored here but still counted in _playedThisHand.
            if (!_playedThisRound.ContainsKey(relative))
            {
                _playedThisRound.Add(relative, playCardMessage.CardPlayed);
            }

            if (_cardsLeft.ContainsKey(relative))
            {
                _cardsLeft[relative]--;
            }

            _playedThisHand.Add(playCardMessage.CardPlayed);
            // _trumpsLeft is null until SetSuit runs, so cards played before trump is set are not
            // removed from it.
            if (_trumpsLeft != null)
            {
                _trumpsLeft.Remove(playCardMessage.CardPlayed);
            }
        }

        /// <summary>
        /// Note players going out
        /// </summary>
        /// <param name="playerOutMessage">The player out message.</param>
        protected void NotePlayerOut(HostPlayerOutMessage playerOutMessage)
        {
            PlayerPosition relative = GetPosition(playerOutMessage.Player);
            if (!_playedThisRound.ContainsKey(relative))
            {
                // A player who went out is recorded with 52 so the round count still advances and
                // the decision methods find an entry for that seat.
                _playedThisRound.Add(relative, 52);
            }

            _playerOut[relative] = true;
            if (!_cardsLeft.ContainsKey(relative))
            {
                _cardsLeft.Add(relative, 0);
            }
            else
            {
                _cardsLeft[relative] = 0;
            }
        }

        /// <summary>
        /// Select the 'best' suit for the hand.
        /// </summary>
        protected List<int> BestHand()
        {
            // Calculate best suit options
            List<int> suitOption = new List<int> { 5, 0, 0, -3, 0, 0, 0, 0, 2, 5, 9, 13, 17 };
            int high = 0;
            int index = 0;
            for (int i = 0; i < 4; i++)
            {
                // isTrump is asked for each suit in turn, so cards it counts as trump for several
                // suits are scored in each of them. Cards are sorted by rank, high first.
                List<int> thisSuit = Hand.Where(c => LocalMatch.isTrump(c, i)).OrderByDescending(c => c % 13).ToList();
                int thisCount = 0;
                foreach (int card in thisSuit)
                {
                    int theCard = card % 13;
                    // A card of rank 0 in the chosen trump group scores as rank 12 or 11 when the
                    // group also holds that suit's card of rank 12 or 11.
                    if (card % 13 == 0)
                    {
                        // Check if there is a offsuit A, if the highest card is a '1' card
                        if (thisSuit.Contains(i * 13 + 12))
                        {
                            theCard = 12;
                        }
                        else if (thisSuit.Contains(i * 13 + 11))
                        {
                            theCard = 11;
                        }
                    }
                    thisCount += suitOption[theCard];
                }
                if (thisSuit.Count > 4)
                {
                    // A suit with more than four cards gets a length bonus: a raw score of 20
                    // becomes 20 + 12 + (32 / 2) = 48. Integer division truncates the half.
                    thisCount = thisCount + 12 + ((thisCount + 12) / 2);
                }
                // Strict comparison: a later suit only replaces an earlier one with a higher
                // score, so ties keep the lowest suit index. If no suit scores above 0, suit 0
                // with score 0 is returned.
                if (thisCount > high)
                {
                    high = thisCount;
                    index = i;
                }
            }
            // The result is index 0 = suit, index 1 = score. MakeBid and GetSuit both rely on this
            // order.
            return new List<int> { index, high };
        }

        /// <summary>
        /// Play a card when requested.
        /// </summary>
        /// <param name="playMessage">The play message.</param>
        protected void GetCard(HostPlayRequestMessage playMessage)
        {
            if (playMessage.Id == this.Id && Hand.Count > 0)
            {
                // The count of cards already in this round sets the agent's seat in the trick: 0
                // leads, 3 plays last. A count of 4 or more falls to default and sends 52.
                int cardsPlayed = _playedThisRound.Count;
                // 52 is used throughout as "no card chosen". It lies outside 0..51, the range the
                // % 13 and * 13 arithmetic assumes.
                int bestCard = 52;
                switch (cardsPlayed)
                {
                    case 0: // Lead
                        bestCard = ProcessLead(playMessage.CanOff);
                        break;
                    case 1: // Follow
                        bestCard = ProcessFollow(playMessage.CanOff);
                        break;
                    case 2: // Assist
                        bestCard = ProcessAssist(playMessage.CanOff);
                        break;
                    case 3: // Cleanup
                        bestCard = ProcessCleanup(playMessage.CanOff);
                        break;
                    default:
                        break;
                }
                // The delay is skipped for the last card in hand.
                if (Hand.Count > 1) 
                {
                    Thread.Sleep(1000);
                }
                
                _currentPlay = new List<int> { bestCard };


                // Send Off
                PlayerCardMessage response = new PlayerCardMessage(this.Id, _currentPlay[0]);
                Match.SendMessage(response);
            }
        }

        /// <summary>
        /// Decision Logic when leading a round.
        /// </summary>
        /// <returns>the card to lead with.</returns>
        protected int ProcessLead(bool canOff)
        {
            int cardPlayed = this.GetHighestTrump();
            // IndexOf returns -1 when the card is not in _trumpsLeft (e.g. 52). In that case the
            // condition falls through to the cardPlayed == 52 test.
            int trumpIndex = _trumpsLeft.IndexOf(cardPlayed);
            // Leading with the highest trump is kept only when it is the top unplayed trump. It is
            // also kept when it is second and not rank 3. Otherwise, or when no trump is held
            // (52), the agent leads its lowest card.
            if (trumpIndex > 1 || trumpIndex > 0 && cardPlayed % 13 == 3 || cardPlayed == 52)
            {
                cardPlayed = this.GetLowestCard(canOff);
            }
            return cardPlayed;
        }

        /// <summary>
        /// Decision Logic when following in a round
        /// </summary>
        /// <returns></returns>
        protected int ProcessFollow(bool canOff)
        {
            int cardPlayed = 52;
            // Right is the player who led before this agent. These index lookups throw if that
            // seat has no recorded card.
            if (!LocalMatch.isTrump(_playedThisRound[PlayerPosition.Right], Suit))
            {
                // If I don't have to play trump, play lowest card
                cardPlayed = this.GetLowestCard(true);
            }
            else
            {
                // Otherwise play suit if authorized or play trump as necessary
                cardPlayed = GetHighestTrump();
                // If the lead beats the agent's best trump, the agent plays its lowest trump
                // instead of wasting a high one.
                if (LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Right], cardPlayed, Suit) > 0)
                {
                    cardPlayed = GetLowestCard(false);
                }
            }

            return cardPlayed;
        }
        
        /// <summary>
        /// Decision Logic when assisting in a round.
        /// </summary>
        /// <returns></returns>
        protected int ProcessAssist(bool canOff)
        {
            int cardPlayed = 52;
            // These are rank-3 trumps in the agent's own hand. Subtracting them from the unplayed
            // rank-3 trumps gives how many rank-3 cards others may still hold. The unplayed list
            // includes the paired suit's rank-3 card.
            int hiddenTrump = this.Hand.Where(h => (h % 13) == 3 && LocalMatch.isTrump(h, this.Suit)).Count();
            int hiddenCounter = _trumpsLeft.Where(t => (t % 13) == 3).Count() - hiddenTrump;

            if (canOff || !LocalMatch.isTrump(_playedThisRound[PlayerPosition.Across], Suit))
            {
                if (hiddenCounter > 0)
                {
                    if (LocalMatch.isTrump(_playedThisRound[PlayerPosition.Right], Suit) && _playedThisRound[PlayerPosition.Right] % 13 > 3)
                    {
                        cardPlayed = GetHigherCard(_playedThisRound[PlayerPosition.Right], true);
                    }
                    else if (!_playerOut[PlayerPosition.Left])
                    {
                        // If the next player is still in, offer the two
                        cardPlayed = GetHigherCard((Suit * 13) + 3, true);
                    }
                    else
                    {
                        // Otherwise offer an x5
                        cardPlayed = GetSpecificCardValue(3, true);
                    }
                }
                else
                {
                    // Otherwise play low card
                    cardPlayed = GetLowestCard(true);
                }
            }
            else
            {
                // Otherwise play trump as necessary
                bool tightTrump = isTrumpTight();

                // When trump is tight or the partner is already winning, the agent plays its
                // rank-3 trump onto the trick.
                if (tightTrump || LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Across], _playedThisRound[PlayerPosition.Right], Suit) > 0)
                {
                    cardPlayed = GetSpecificCardValue(3, false);
                }
                else if (_playedThisRound.Where(k => (k.Value % 13) == 3).Count() > 0 || hiddenCounter > 0)
                {
                    cardPlayed = GetHigherCard(_playedThisRound[PlayerPosition.Right], false);
                }
                else
                {
                    cardPlayed = GetLowestCard(false);
                }
            }

            return cardPlayed;
        }

        /// <summary>
        /// Decision Logic when cleaning up a round.
        /// </summary>
        /// <returns></returns>
        protected int ProcessCleanup(bool canOff)
        {
            int cardPlayed = 52;
            if (!LocalMatch.isTrump(_playedThisRound[PlayerPosition.Left], Suit))
            {
                if (LocalMatch.isTrump(_playedThisRound[PlayerPosition.Right], Suit) && _playedThisRound[PlayerPosition.Right] % 13 == 3)
                {
                    cardPlayed = GetHigherCard(_playedThisRound[PlayerPosition.Right], true);
                }
                else if (!LocalMatch.isTrump(_playedThisRound[PlayerPosition.Right], Suit) || LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Across], _playedThisRound[PlayerPosition.Right], Suit) > 0)
                {
                    cardPlayed = GetSpecificCardValue(3, true);
                }
                else
                {
                    cardPlayed = GetLowestCard(true);
                }
            }
            else
            {
                bool tightTrump = isTrumpTight();
                int hiddenTrump = this.Hand.Where(h => (h % 13) == 3 && LocalMatch.isTrump(h, this.Suit)).Count();
                int hiddenCounter = _trumpsLeft.Where(t => (t % 13) == 3).Count() - hiddenTrump;
                // && binds tighter than ||, so the rank-3 card is also played when trump is tight,
                // whoever is winning.
                if (LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Across], _playedThisRound[PlayerPosition.Left], Suit) > 0 && LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Across], _playedThisRound[PlayerPosition.Right], Suit) > 0 || tightTrump)
                {
                    cardPlayed = GetSpecificCardValue(3, false);
                }
                else if (_playedThisRound.Where(k => (k.Value % 13) == 3).Count() > 0 || hiddenCounter > 0)
                {
                    cardPlayed = GetHighestTrump();
                    // The highest trump is played only if it beats both opponents' cards.
                    // Otherwise the agent plays its lowest trump.
                    if (LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Left], cardPlayed, Suit) > 0 || LocalMatch.CompareCards(_playedThisRound[PlayerPosition.Right], cardPlayed, Suit) > 0)
                    {
                        cardPlayed = GetLowestCard(false);
                    }
                }
                else
                {
                    cardPlayed = GetLowestCard(false);
                }
            }

            return cardPlayed;
        }

        /// <summary>
        /// Get the highest trump in the hand.
        /// </summary>
        /// <returns></returns>
        protected int GetHighestTrump()
        {
            // Check for highest trump in hand
            int cardPlayed = 52;
            for (int i = 0; i < Hand.Count; i++)
            {
                // CompareCards against 52 decides the first pick. The result is the trump that
                // beats all others held, or 52 if no trump is held.
                if (LocalMatch.isTrump(Hand[i], Suit) && LocalMatch.CompareCards(Hand[i], cardPlayed, Suit) > 0)
                {
                    cardPlayed = Hand[i];
                }
            }
            return cardPlayed;
        }

        /// <summary>
        /// Get the lowest card in hand.
        /// </summary>
        /// <param name="allowOff">if set to <c>true</c> [allow off].</param>
        /// <returns></returns>
        protected int GetLowestCard(bool allowOff)
        {
            int cardPlayed = 52;
            int backUpCard = 52;
            if (allowOff)
            {
                for (int i = 0; i < Hand.Count; i++)
                {
                    // This takes the last non-trump in hand order, not the lowest by rank.
                    if (!LocalMatch.isTrump(Hand[i], Suit))
                    {
                        cardPlayed = Hand[i];
                    }
                }
            }

            if (cardPlayed == 52)
            {
                for (int i = 0; i < Hand.Count; i++)
                {
                    if (LocalMatch.isTrump(Hand[i], Suit))
                    {
                        if (LocalMatch.CompareCards(Hand[i], cardPlayed, Suit) < 0 || cardPlayed == 52)
                        {
                            // When looking for a low trump, rank 3 is skipped and held as a
                            // backup. It is played only when it is the sole trump found.
                            if (Hand[i] % 13 != 3)
                            {
                                cardPlayed = Hand[i];
                            }
                            else
                            {
                                backUpCard = Hand[i];
                            }
                        }
                    }
                }
                if (cardPlayed == 52)
                {
                    cardPlayed = backUpCard;
                }
            }
            return cardPlayed;
        }

        /// <summary>
        /// Get a card higher than the target.
        /// </summary>
        /// <param name="allowOff">if set to <c>true</c> [allow off].</param>
        /// <returns></returns>
        protected int GetHigherCard(int target, bool allowOff)
        {
            int cardPlayed = 52;
            for (int i = 0; i < Hand.Count; i++)
            {
                // This keeps the last card in hand order that beats the target, not the smallest
                // winning card. If none beats it, the lowest card is used.
                if (LocalMatch.CompareCards(Hand[i], target, Suit) > 0)
                {
                    cardPlayed = Hand[i];
                }
            }

            if (cardPlayed == 52)
            {
                cardPlayed = GetLowestCard(allowOff);
            }
            return cardPlayed;
        }

        /// <summary>
        /// Get a trump of the given value.
        /// </summary>
        /// <param name="allowOff">if set to <c>true</c> [allow off].</param>
        /// <returns></returns>
        protected int GetSpecificCardValue(int target, bool allowOff)
        {
            int cardPlayed = 52;
            for (int i = 0; i < Hand.Count; i++)
            {
                // This picks a trump of exactly the given rank; all callers pass 3. If none is
                // held, the lowest card is used.
                if (LocalMatch.isTrump(Hand[i], Suit) && Hand[i] % 13 == target)
                {
                    cardPlayed = Hand[i];
                }
            }

            if (cardPlayed == 52)
            {
                cardPlayed = GetLowestCard(allowOff);
            }
            return cardPlayed;
        }

        protected bool isTrumpTight()
        {
            // Check for stacked '5'
            int trumpResolution = Suit * 13 + 3;
            // This finds where this suit's rank-3 card, or failing that the paired suit's, sits in
            // the unplayed list. Trump is "tight" only if the agent holds every unplayed trump
            // above that point.
            int trumpStop = _trumpsLeft.IndexOf(trumpResolution);
            if (trumpStop == -1)
            {
                trumpResolution = (trumpResolution < 26) ? trumpResolution + 26 : trumpResolution - 26;
                trumpStop = _trumpsLeft.IndexOf(trumpResolution);
            }
            if (trumpStop == -1)
            {
                // If neither rank-3 card is left, the check covers as many top trumps as the
                // smaller of hand size and unplayed count.
                trumpStop = (Hand.Count < _trumpsLeft.Count) ? Hand.Count : _trumpsLeft.Count;
            }
            for (int i = 0; i < trumpStop; i++)
            {
                if (!Hand.Contains(_trumpsLeft[i]))
                {
                    return false;
                }
            }

            // Check for stacked trump in points
            if (_trumpsLeft.Count > 0 && _playedThisRound.Where(k => LocalMatch.CompareCards(k.Value, _trumpsLeft[0], Suit) > 0 && (k.Key == PlayerPosition.Left || k.Key == PlayerPosition.Right)).Count() > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Note to reset round for fresh start.
        /// </summary>
        protected void NoteRoundOver(HostRoundPointsMessage roundMessage)
        {
            // A new dictionary replaces the old one, so GetCard sees a count of 0 and the agent
            // leads if asked first.
            _playedThisRound = new Dictionary<PlayerPosition, int>();
        }

        /// <summary>
        /// Sets the trump suit for play.
        /// </summary>
        protected void SetSuit(HostSuitMessage suitMessage)
        {
            // A new trump suit starts fresh bid tracking. NoteBid compares against 0, so bids of 0
            // or less are never recorded as high.
            _currentHighBidder = Guid.Empty;
            _currentHighBid = 0;
            _suit = suitMessage.Suit;
            ConfigureTracking();
        }

        /// <summary>
        /// Configures the variables used to track unplayed cards.
        /// </summary>
        protected void ConfigureTracking()
        {
            int startIndex = _suit * 13;
            // For suit 1, startIndex 13 gives relIndex 39. For suit 3, 39 gives 13.
            int relIndex = (startIndex < 26) ? startIndex + 26 : startIndex - 26;
            // Trump ranks are ordered from 12 down to 0, with rank 3 of the paired suit inserted
            // after the suit's own rank 3. That suit is 26 card numbers away, i.e. suit 0 pairs
            // with 2 and 1 with 3. Index 0 is therefore the highest unplayed trump, and
            // ProcessLead and isTrumpTight depend on this order.
            _trumpsLeft = new List<int> { 12 + startIndex, 11 + startIndex, 10 + startIndex, 9 + startIndex, 8 + startIndex,
                                                7 + startIndex, 6 + startIndex, 5 + startIndex, 4 + startIndex, 3 + startIndex,
                                                3 + relIndex, 2 + startIndex, 1 + startIndex, startIndex};
            // The out flags are reset each time trump is set. ProcessAssist reads _playerOut[Left]
            // and would throw if SetSuit had not run first.
            _playerOut = new Dictionary<PlayerPosition, bool> { { PlayerPosition.Left, false }, { PlayerPosition.Across, false }, { PlayerPosition.Right, false }, { PlayerPosition.Self, false } };
        }

        /// <summary>
        /// Select the 'best' suit for the hand.
        /// </summary>
        protected void GetSuit(HostSuitRequestMessage suitMessage)
        {
            if (suitMessage.Id == Id)
            {
                List<int> best = BestHand();
                Thread.Sleep(1250);

                // Send off the best suit
                PlayerSuitMessage response = new PlayerSuitMessage(Id, best[0]);
                Match.SendMessage(response);
            }
        }

        #endregion

        #region Receiving Messages

        /// <summary>
        /// Informs the player of a message not intended for him/her.
        /// </summary>
        /// <param name="information">The information.</param>
        public void InformMessage(Message information)
        {
            // Messages for other players update tracking directly on the caller's thread, without
            // the queue. Bury and request messages are ignored here.
            switch (information.MessageType)
            {
                case MessageType.HostCullHand:
                    NoteCull((HostCullHandMessage)information);
                    break;
                case MessageType.HostHandPoints:
                    NoteHandOver((HostHandPointsMessage)information);
                    break;
                case MessageType.HostHighBid:
                    NoteBid((HostHighBidMessage)information);
                    break;
                case MessageType.HostPlayCard:
                    NotePlayedCard((HostPlayCardMessage)information);
                    break;
                case MessageType.HostPlayerOut:
                    NotePlayerOut((HostPlayerOutMessage)information);
                    break;
                case MessageType.HostRoundPoints:
                    NoteRoundOver((HostRoundPointsMessage)information);
                    break;
                case MessageType.HostSuit:
                    SetSuit((HostSuitMessage)information);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Changes the name.
        /// </summary>
        public void ChangeName()
        {
            Dictionary<Guid, string> playerNames = _match.GetPlayerNames();
            int newNameIndex;
            do
            {
                newNameIndex = RNG.Next(AINameBank.Count);
            } while (playerNames.ContainsValue(AINameBank[newNameIndex]));
            _name = AINameBank[newNameIndex];
        }

        #endregion

        #region Nicknames

        public static List<string> AINameBank = new List<string> {
            "Aaron",
            "Abbey",
            "Adam",
            "Alex",
            "Allison",
            "Amanda",
            "Amber",
            "Amy",
            "Andrew",
            "Angela",
            "Anne",
            "Ariele",
            "Audry",
            "Benjamin",
            "Beth",
            "Billy",
            "Blake",
            "Blandon",
            "Bob",
            "Brandon",
            "Brian",
            "Brooke",
            "Bruce",
            "Candice",
            "Carlos",
            "Caroline",
            "Casey",
            "Catherine",
            "Celia",
            "Chad",
            "Chantelle",
            "Charles",
            "Chris",
            "Christian",
            "Christopher",
            "Chloe",
            "Christina",
            "Corey",
            "Courtney",
            "Dan",
            "David",
            "Dionee",
            "Donald",
            "Eddie",
            "Edmond",
            "Elizabeth",
            "Ellen",
            "Eric",
            "Ernest",
            "Eve",
            "Frank",
            "George",
            "Ginger",
            "Hanna",
            "Harv",
            "Helen",
            "Hester",
            "Hillary",
            "Jana",
            "Jason",
            "Jean",
            "Jeffrey",
            "Jennifer",
            "Jerry",
            "Jesse",
            "Jessica",
            "Joe",
            "John",
            "Jonathan",
            "Joni",
            "Jordan",
            "Joseph",
            "Joshua",
            "Joy",
            "Justin",
            "Katie",
            "Kaye",
            "Keith",
            "Kelly",
            "Kerry",
            "Kyle",
            "Lacy",
            "Landry",
            "Laura",
            "Lauren",
            "Lee",
            "Lindsey",
            "Lisa",
            "Lucas",
            "Mary",
            "Matt",
            "Melissa",
            "Micheal",
            "Michelle",
            "Monique",
            "Neal",
            "Nick",
            "Nicole",
            "Nikki",
            "Paul",
            "Paula",
            "Penny",
            "Phillip",
            "Rachel",
            "Richard",
            "Robin",
            "Sarah",
            "Shawn",
            "Stephanie",
            "Steve",
            "Stewart",
            "Sue",
            "Susan",
            "Teresa",
            "Terry",
            "Tesia",
            "Tiffany",
            "Travis",
            "Vernon",
            "Victoria",
            "Virgina",
            "Waymon",
            "Will"
        };

        #endregion

        #region Random Number Generator

        private static Random _rng;

        /// <summary>
        /// Random Number Generator
        /// </summary>
        protected static Random RNG
        {
            get
            {
                // The generator is created lazily and shared by all agents. The null check is not
                // locked.
                if (_rng == null)
                {
                    _rng = new Random();
                }
                return _rng;
            }
        }

        #endregion

    }
}
