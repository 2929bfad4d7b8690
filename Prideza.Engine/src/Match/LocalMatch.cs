/*
 * Runs a four-seat trick-taking card game on the host side as a message-driven state machine.
 * Players and the network session post messages into a locked queue, and ProcessNextMessage hands
 * them one at a time to a background worker. Each handler checks the sender against
 * _currentTarget, updates the shared deck, hands and scores, and broadcasts host messages to every
 * seat. A round runs StartRound (shuffle and deal), then bidding in ReceiveBid, trump choice and
 * re-deal in ReceiveSuit, an optional bury in ReceiveBury, and tricks in ReceiveCard, which scores
 * each trick and hand and starts the next round until a team reaches Parameters.WinPoint. Seats
 * form a ring through each player's Left link, and cards are ints 0 to 51 with suit card / 13 and
 * rank card % 13.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prideza.Network;
using Prideza.Network.PlayerMessages;
using Prideza.Network.HostMessages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Prideza.Engine.Player;
using Prideza.Events;
using System.ComponentModel;

namespace Prideza.Engine.Match
{
    public class LocalMatch : IMatch
    {
        /// <summary>
        /// Card order for the round; StartRound fills it with 0 to 51 and shuffles it, and _topDeck
        /// indexes the next card not yet dealt.
        /// </summary>
        private int[] _deck = new int[52];
        private int[] _discard = new int[52];
        private int[] _playmat = new int[12];
        /// <summary>
        /// Seats 0 to 3. Teams are seat % 2, so seats 0 and 2 play together, and each player's Left
        /// is the next seat up, wrapping from 3 to 0.
        /// </summary>
        private IPlayer[] _player = new IPlayer[4];
        private int _topDeck;
        /// <summary>
        /// Highest bid so far in the current round; 0 means no bid yet.
        /// </summary>
        private int _bid;
        /// <summary>
        /// Trump suit 0 to 3, set by ReceiveSuit.
        /// </summary>
        private int _trump;
        private IPlayer _highBidder;
        private IPlayer _dealer;
        private IPlayer _leader;
        /// <summary>
        /// The seat whose reply is awaited; handlers drop any bid, suit, bury or card message from
        /// another player.
        /// </summary>
        private IPlayer _currentTarget;
        /// <summary>
        /// Shared between callers posting messages and ProcessNextMessage; every access is made
        /// under a lock on the queue itself.
        /// </summary>
        private Queue<Message> _messageQueue;
        /// <summary>
        /// Only Waiting lets ProcessNextMessage start the next handler, so game state is changed by
        /// one handler at a time.
        /// </summary>
        private RunState _currentRunState;
        /// <summary>
        /// Kept so GamerLeft can send the latest request again to a seat taken over by its AI.
        /// </summary>
        private Message _lastMessageSent;
        /// <summary>
        /// True while a non-trump card may be played in the current trick; set at each trick start
        /// and cleared when the leader leads a trump.
        /// </summary>
        private bool _allowOff;

        /// <summary>
        /// Running score per team across hands, indexed by team (seat % 2).
        /// </summary>
        private int[] _totalPoints = new int[2];
        /// <summary>
        /// Points taken by each team during the current hand, reset by StartRound.
        /// </summary>
        private int[] _currentHand = new int[2];

        public int Trump
        {
            get
            {
                return _trump;
            }
        }

        #region IMatch Members

        /// <summary>
        /// Messages a player sends to the match are queued just like network data, so local and
        /// remote input follow the same path.
        /// </summary>
        public void SendMessage(Message outgoingMessage)
        {
            ReceiveMessage(outgoingMessage);
        }

        public void ReceiveMessage(Message receivedMessage)
        {
            lock (_messageQueue)
            {
                _messageQueue.Enqueue(receivedMessage);
            }
        }

        public void ProcessNextMessage()
        {
            // A message is dequeued only while no worker is running. Running is set before the
            // worker starts, so a second call made before DoWork starts dequeues nothing.
            lock (_messageQueue)
            {
                if(_messageQueue.Count > 0 && _currentRunState == RunState.Waiting)
                {
                    BackgroundWorker receiver = new BackgroundWorker();
                    receiver.DoWork += new DoWorkEventHandler(receiver_DoWork);
                    receiver.RunWorkerCompleted += new RunWorkerCompletedEventHandler(receiver_Completed);
                    _currentRunState = RunState.Running;
                    // The dequeued message becomes e.Argument in receiver_DoWork.
                    receiver.RunWorkerAsync(_messageQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Calls each of the four seats in turn so each can handle its own queued messages.
        /// </summary>
        public void ProcessPlayers()
        {
            foreach (IPlayer p in _player)
            {
                p.ProcessNextMessage();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It casts by MessageType, and types other than the five player
        /// messages fall through the switch and are dropped.
        /// </summary>
        private void receiver_DoWork(object sender, DoWorkEventArgs e)
        {
            Message nextMessage = (Message)e.Argument;
            switch (nextMessage.MessageType)
            {
                case MessageType.PlayerBid:
                    ReceiveBid((PlayerBidMessage)nextMessage);
                    break;
                case MessageType.PlayerBury:
                    ReceiveBury((PlayerBuryMessage)nextMessage);
                    break;
                case MessageType.PlayerCard:
                    ReceiveCard((PlayerCardMessage)nextMessage);
                    break;
                case MessageType.PlayerRegister:
                    RegisterPlayer((PlayerRegisterMessage)nextMessage);
                    break;
                case MessageType.PlayerSuit:
                    ReceiveSuit((PlayerSuitMessage)nextMessage);
                    break;
            }
        }

        /// <summary>
        /// Reopens the queue for the next message once the handler finishes, also when it threw,
        /// since RunWorkerCompleted is raised either way.
        /// </summary>
        private void receiver_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _currentRunState = RunState.Waiting;
        }

        /// <summary>
        /// Wires the UI to the first seat whose runtime type is exactly LocalPlayer, so subclasses
        /// are not matched. UI input goes to that player's Send methods and its UIEvent goes back
        /// to the responder. When a network session is active, incoming data and departures are
        /// hooked up here as well.
        /// </summary>
        public void AttachUIEvents(IPlayResponder responder)
        {
            LocalPlayer uiPlayer = _player.FirstOrDefault(p => p != null && p.GetType() == typeof(LocalPlayer)) as LocalPlayer;
            if (uiPlayer != null)
            {
                uiPlayer.UIEvent += responder.UIEvent;
                responder.GetPlayerName += uiPlayer.GetPlayerName;
                responder.BidPlaced += uiPlayer.SendBid;
                responder.SuitPlaced += uiPlayer.SendSuit;
                responder.CardSelected += uiPlayer.SendCard;
                responder.BuryCardsSelected += uiPlayer.SendBury;
            }
            if (SessionManager.Active)
            {
                SessionManager.DataReceived += DataReceived;
                SessionManager.Session.GamerLeft += GamerLeft;
            }
        }

        /// <summary>
        /// Undoes AttachUIEvents; it must get the same responder so that each removal finds the
        /// handler that was added.
        /// </summary>
        public void DetachUIEvents(IPlayResponder responder)
        {
            LocalPlayer uiPlayer = _player.FirstOrDefault(p => p != null && p.GetType() == typeof(LocalPlayer)) as LocalPlayer;
            if (uiPlayer != null)
            {
                uiPlayer.UIEvent -= responder.UIEvent;
                responder.GetPlayerName -= uiPlayer.GetPlayerName;
                responder.BidPlaced -= uiPlayer.SendBid;
                responder.SuitPlaced -= uiPlayer.SendSuit;
                responder.CardSelected -= uiPlayer.SendCard;
                responder.BuryCardsSelected -= uiPlayer.SendBury;
            }
            if (SessionManager.Active)
            {
                SessionManager.DataReceived -= DataReceived;
                SessionManager.Session.GamerLeft -= GamerLeft;
            }
        }

        /// <summary>
        /// Lists seat Ids in play order by following Left links, starting left of the dealer and
        /// ending with the dealer; with the dealer in seat 2 the result is seats 3, 0, 1, 2.
        /// </summary>
        public Guid[] GetBidOrder()
        {
            List<Guid> seatOrder = new List<Guid>();
            IPlayer p = _dealer;
            do
            {
                p = p.Left;
                seatOrder.Add(p.Id);
            } while (p != _dealer);
            return seatOrder.ToArray();
        }

        /// <summary>
        /// Maps each filled seat's Id to its name; a repeated Id would make Dictionary.Add throw.
        /// </summary>
        public Dictionary<Guid, string> GetPlayerNames()
        {
            Dictionary<Guid, string> result = new Dictionary<Guid, string>();
            foreach(IPlayer p in _player)
            {
                if (p != null)
                {
                    result.Add(p.Id, p.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// True when the player holds both rank 0 and rank 12 of any one suit, checked suit by suit
        /// (0 and 12, 13 and 25, 26 and 38, 39 and 51). ReceiveBid uses it to decide whether a bid
        /// of 13 or more may still be raised.
        /// </summary>
        public bool AceDeuce(Guid targetId)
        {
            IPlayer target = _player.FirstOrDefault(p => p.Id == targetId);
            if (target != null)
            {
                if (target.Hand.Contains(0) && target.Hand.Contains(12) ||
                    target.Hand.Contains(13) && target.Hand.Contains(25) ||
                    target.Hand.Contains(26) && target.Hand.Contains(38) ||
                    target.Hand.Contains(39) && target.Hand.Contains(51))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Same test as AceDeuce for a single suit: with suit 2 it looks for cards 26 and 38.
        /// </summary>
        public bool SuitAceDeuce(Guid targetId, int suit)
        {
            IPlayer target = _player.FirstOrDefault(p => p.Id == targetId);
            if (target != null)
            {
                if (target.Hand.Contains(suit * 13) && target.Hand.Contains(12 + suit * 13))
                {
                    return true;
                }
            }

            return false;
       
        }
        #endregion

        public RunState CurrentRunState
        {
            get
            {
                return _currentRunState;
            }
        }

        /// <summary>
        /// Seats only the local player, at seat 0; StartMatch later fills seats 1 to 3 through
        /// RegisterPlayer, which also links the ring.
        /// </summary>
        public LocalMatch(Profile playerProfile)
        {
            LocalPlayer localPlayer = new LocalPlayer(this, playerProfile);
            _player[0] = localPlayer;

            _messageQueue = new Queue<Message>();
            _currentRunState = RunState.Waiting;
        }

        /// <summary>
        /// Builds the ring from a session whose gamers carry their seat number in Tag. Each new
        /// player points Left to the next seat if it exists, and the player in the previous seat,
        /// if present, is pointed at the new one, so the ring closes whatever order seats arrive
        /// in. Example: seat 2 made first gets Left null; when seat 3 arrives, seat 2's Left
        /// becomes seat 3.
        /// </summary>
        public LocalMatch(NetworkSession session)
        {
            foreach (NetworkGamer g in session.AllGamers)
            {
                // A gamer for whom the lobby had no seat free takes no part in the match.
                if (g.Tag == null)
                    continue;
                int seat = (int)g.Tag;
                int leftSeat = (seat + 1) % 4;
                int rightSeat = (seat + 3) % 4;
                if (g.IsLocal)
                {
                    _player[seat] = new LocalPlayer(this, new Profile(g));
                }
                else
                {
                    _player[seat] = new RemotePlayer(new Profile(g), this);
                }
                // Seats 0 and 2 form team 0, seats 1 and 3 form team 1.
                _player[seat].Team = seat % 2;
                _player[seat].Left = _player[leftSeat];
                if (_player[rightSeat] != null)
                {
                    _player[rightSeat].Left = _player[seat];
                }
            }

            _messageQueue = new Queue<Message>();
            _currentRunState = RunState.Waiting;
        }

        /// <summary>
        /// Turns raw session bytes into a Message and queues it, so remote players' messages go
        /// through the same worker as local ones.
        /// </summary>
        protected void DataReceived(object sender, SessionDataReceivedEventArgs e)
        {
            ReceiveMessage(Message.ParseData(e.RawData));
        }

        /// <summary>
        /// Every filled seat receives every host message; the message is then recorded for
        /// GamerLeft.
        /// </summary>
        protected void DispatchMessage(Message outgoingMessage)
        {
            for (int i = 0; i < _player.Length; i++)
            {
                if (_player[i] != null)
                {
                    _player[i].SendMessage(outgoingMessage);
                }
            }
            _lastMessageSent = outgoingMessage;
        }

        /// <summary>
        /// When a remote gamer leaves, that seat switches to its AI and gets the last broadcast
        /// again so it can answer whatever request was pending, and every seat is told the seat's
        /// current Name. Gamers without a seat are ignored.
        /// </summary>
        protected void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (e.Gamer.Tag == null)
                return;
            int seat = (int)e.Gamer.Tag;
            if (_player[seat] is RemotePlayer)
            {
                (_player[seat] as RemotePlayer).AIActive = true;
                _player[seat].SendMessage(_lastMessageSent);
                HostPlayerNameChange playerNameChange = new HostPlayerNameChange(_player[seat].Id, _player[seat].Name);
                DispatchMessage(playerNameChange);
            }
        }

        /// <summary>
        /// Puts a new player in the requested seat, replacing any occupant, and links it into the
        /// ring. Out-of-range seats are ignored, and an Unknown or AI type gives an AIPlayer.
        /// </summary>
        protected void RegisterPlayer(PlayerRegisterMessage registerMessage)
        {
            if (registerMessage.RequestedSeat < 0 || registerMessage.RequestedSeat >= _player.Length)
            {
                return;
            }
            IPlayer registerPlayer;
            switch (registerMessage.PlayerType)
            {
                case PlayerType.Local:
                    registerPlayer = new LocalPlayer(this, null);
                    break;
                case PlayerType.Remote:
                    registerPlayer = new RemotePlayer(null, this);
                    break;
                case PlayerType.AI:
                default:
                    registerPlayer = new AIPlayer(this);
                    break;
            }
            _player[registerMessage.RequestedSeat] = registerPlayer;
            // Despite their names, leftSeat is the previous seat, whose Left becomes the new
            // player, and rightSeat is the next seat, which the new player's Left points to;
            // registering seat 0 links seat 3 to seat 0 and seat 0 to seat 1.
            int leftSeat = (registerMessage.RequestedSeat + 3) % 4;
            int rightSeat = (registerMessage.RequestedSeat + 1) % 4;
            if (_player[leftSeat] != null)
            {
                _player[leftSeat].Left = registerPlayer;
            }
            registerPlayer.Left = _player[rightSeat];
            registerPlayer.Team = registerMessage.RequestedSeat % 2;
            HostRegisterMessage hostRegisterMessage = new HostRegisterMessage(0, registerPlayer.Id, registerMessage.RequestedSeat, registerPlayer.Name);
            DispatchMessage(hostRegisterMessage);
        }

        /// <summary>
        /// Fills every empty seat with an AI. When a session is active, it announces each seated
        /// gamer again with its gamer Id and gamertag. It then resets the match score, makes the
        /// first exact LocalPlayer the dealer and starts the first round. Filling seats in order 0
        /// to 3 lets each registration close the ring link left open by the one before it.
        /// </summary>
        public void StartMatch()
        {
            for (int i = 0; i < _player.Length; i++)
            {
                if (_player[i] == null)
                {
                    PlayerRegisterMessage registerMessage = new PlayerRegisterMessage(PlayerType.Unknown, i);
                    RegisterPlayer(registerMessage);
                }
            }
            if (SessionManager.Active)
            {
                foreach (NetworkGamer g in SessionManager.Session.AllGamers)
                {
                    if (g.Tag == null)
                        continue;
                    int seat = (int)g.Tag;
                    HostRegisterMessage hostRegisterMessage = new HostRegisterMessage(g.Id, _player[seat].Id, seat, g.Gamertag);
                    DispatchMessage(hostRegisterMessage);
                }
            }
            for (int i = 0; i < _totalPoints.Length; i++)
            {
                _totalPoints[i] = 0;
            }
            _dealer = _player.FirstOrDefault(p => p.GetType() == typeof(LocalPlayer));
            StartRound();
        }

        /// <summary>
        /// Resets the hand score, shuffles, deals nine cards to each seat and asks the player left
        /// of the dealer for the first bid. Hands are expected to be empty on entry, since the deal
        /// only tops each seat up to nine.
        /// </summary>
        public void StartRound()
        {
            for (int i = 0; i < _currentHand.Length; i++)
            {
                _currentHand[i] = 0;
            }
            for (int i = 0; i < 52; i++)
            {
                _deck[i] = i;
            }
            _topDeck = 0;
            Random r = new Random();
            // Shuffles by 2000 swaps of two random positions.
            for (int i = 0; i < 2000; i++)
            {
                int r1 = r.Next(52);
                int r2;
                // The two positions must differ, because the XOR swap below would zero a card
                // swapped with itself.
                do
                {
                    r2 = r.Next(52);
                } while (r2 == r1);
                // XOR swap of _deck[r1] and _deck[r2] without a temporary.
                _deck[r1] ^= _deck[r2];
                _deck[r2] ^= _deck[r1];
                _deck[r1] ^= _deck[r2];
            }
            // Every seat gets the full shuffled order before the deal.
            HostDeckMessage shuffleMessage = new HostDeckMessage(_dealer.Id, _deck);
            DispatchMessage(shuffleMessage);
            _currentTarget = _dealer.Left;
            // Deals three cards at a time around the ring from left of the dealer. After 12
            // packets all four seats hold nine, the next target already has nine so the loop
            // stops, and _topDeck is 36.
            while (_currentTarget.Hand.Count < 9)
            {
                List<int> dealMessage = new List<int>();
                for (int i = 0; i < 3; i++)
                {
                    _currentTarget.Hand.Add(_deck[_topDeck]);
                    dealMessage.Add(_deck[_topDeck]);
                    _topDeck++;
                }
                HostDealMessage dealOutMessage = new HostDealMessage(_currentTarget.Id, dealMessage);
                DispatchMessage(dealOutMessage);
                _currentTarget = _currentTarget.Left;
            }
            _bid = 0;
            _highBidder = null;
            _currentTarget = _dealer.Left;
            // The first bidder is asked for at least Parameters.LowBid with the force flag set.
            HostBidRequestMessage bidMessage = new HostBidRequestMessage(_currentTarget.Id, Parameters.LowBid, true);
            DispatchMessage(bidMessage);

        }

        /// <summary>
        /// Handles one bid from the seat being asked. A strictly higher bid takes the lead, and
        /// every bid, even a lower one, is broadcast. Bidding goes once around the ring and ends
        /// after the dealer, who bids last.
        /// </summary>
        protected void ReceiveBid(PlayerBidMessage bidMessage)
        {
            if (bidMessage.Id == _currentTarget.Id)
            {
                if (bidMessage.Bid > _bid)
                {
                    _highBidder = _currentTarget;
                    _bid = bidMessage.Bid;
                }
                HostHighBidMessage hostBidMessage = new HostHighBidMessage(_currentTarget.Id, bidMessage.Bid);
                DispatchMessage(hostBidMessage);
                if (_currentTarget != _dealer)
                {
                    _currentTarget = _currentTarget.Left;
                    // forceBid is false only when the dealer is next and no one has yet bid at
                    // least LowBid.
                    bool forceBid = !(_currentTarget == _dealer && _bid < Parameters.LowBid);
                    int minimumBid = -1;
                    // Minimum for the next bidder: one above the current bid while it is under 13;
                    // from 13 up only a player for whom AceDeuce is true may raise, otherwise -1
                    // is sent. With no bid yet it is LowBid, or ForceBid when forceBid is false.
                    // Example: bid 12 gives 13; bid 13 to a player without rank 0 and rank 12 of
                    // one suit gives -1.
                    if (_bid > 0)
                    {
                        if (_bid < 13 || AceDeuce(_currentTarget.Id))
                        {
                            minimumBid = _bid + 1;
                        }
                        else
                        {
                            minimumBid = -1;
                        }
                    }
                    else if (forceBid)
                    {
                        minimumBid = Parameters.LowBid;
                    }
                    else
                    {
                        minimumBid = Parameters.ForceBid;
                    }
                    HostBidRequestMessage nextBidMessage = new HostBidRequestMessage(_currentTarget.Id, minimumBid, forceBid);
                    DispatchMessage(nextBidMessage);
                }
                else
                {
                    // After the dealer's bid, the high bidder names trump.
                    _currentTarget = _highBidder;
                    HostSuitRequestMessage suitRequestMessage = new HostSuitRequestMessage(_currentTarget.Id);
                    DispatchMessage(suitRequestMessage);
                }
            }
        }

        /// <summary>
        /// Accepts trump only from the high bidder and only for suits 0 to 3. Every seat then drops
        /// its non-trump cards, the seats other than the dealer are filled back to six, the dealer
        /// gets all remaining trump from the deck, and play or a bury begins.
        /// </summary>
        protected void ReceiveSuit(PlayerSuitMessage suitMessage)
        {
            if (suitMessage.Id == _currentTarget.Id && suitMessage.Suit >= 0 && suitMessage.Suit < 4)
            {
                _trump = suitMessage.Suit;
                HostSuitMessage hostSuitMessage = new HostSuitMessage(_trump, _bid, _highBidder.Id);
                DispatchMessage(hostSuitMessage);
                List<int> extraCards = new List<int>();
                // Non-trump cards are collected first and removed afterwards, so the hand is not
                // changed while it is scanned; only the dealer's discards are kept in extraCards.
                for (int i = 0; i < _player.Length; i++)
                {
                    List<int> nonTrumpCards = new List<int>();
                    for (int j = 0; j < _player[i].Hand.Count; j++)
                    {
                        if (!isTrump(_player[i].Hand[j], _trump))
                        {
                            nonTrumpCards.Add(_player[i].Hand[j]);
                        }
                    }
                    foreach (int nonTrumpCard in nonTrumpCards)
                    {
                        if (_player[i] == _dealer)
                        {
                            extraCards.Add(nonTrumpCard);
                        }
                        _player[i].Hand.Remove(nonTrumpCard);
                    }
                    // The cull message carries a copy of the kept hand and a flag marking the
                    // dealer.
                    HostCullHandMessage cullHandMessage = new HostCullHandMessage(_player[i].Id, _player[i] == _dealer, new List<int>(_player[i].Hand));
                    DispatchMessage(cullHandMessage);
                }
                // Refills each seat from left of the dealer round to the seat before the dealer,
                // who is handled afterwards.
                _currentTarget = _dealer.Left;
                do
                {
                    List<int> complementMessage = new List<int>();
                    while (_currentTarget.Hand.Count < 6 && _topDeck < 52)
                    {
                        _currentTarget.Hand.Add(_deck[_topDeck]);
                        complementMessage.Add(_deck[_topDeck]);
                        _topDeck++;
                    }
                    // Once the deck is used up, cards are taken in deck order from index 0,
                    // skipping any card a seat holds, so discarded cards come back into play.
                    int remains = 0;
                    while (_currentTarget.Hand.Count < 6)
                    {
                        if (!_currentTarget.Hand.Contains(_deck[remains]) &&
                            !_currentTarget.Left.Hand.Contains(_deck[remains]) &&
                            !_currentTarget.Left.Left.Hand.Contains(_deck[remains]) &&
                            !_currentTarget.Left.Left.Left.Hand.Contains(_deck[remains]))
                        {
                            _currentTarget.Hand.Add(_deck[remains]);
                            complementMessage.Add(_deck[remains]);

                        }
                        remains++;
                    }
                    HostDealMessage complementOutMessage = new HostDealMessage(_currentTarget.Id, complementMessage);
                    DispatchMessage(complementOutMessage);
                    _currentTarget = _currentTarget.Left;
                } while (_currentTarget != _dealer);
                // The dealer takes every trump left in the deck, even beyond six, and the other
                // cards join the dealer's discards in extraCards.
                List<int> extraMessage = new List<int>();
                for (int i = _topDeck; i < 52; i++)
                {
                    if (isTrump(_deck[i], _trump))
                    {
                        _dealer.Hand.Add(_deck[i]);
                        extraMessage.Add(_deck[i]);
                    }
                    else
                    {
                        extraCards.Add(_deck[i]);
                    }
                }
                // If the dealer has fewer than six, the front of extraCards fills the gap, the
                // dealer's own discards coming before the deck leftovers.
                while (_dealer.Hand.Count < 6)
                {
                    if (extraCards.Count > 0)
                    {
                        _dealer.Hand.Add(extraCards[0]);
                        extraMessage.Add(extraCards[0]);
                        extraCards.RemoveAt(0);
                    }
                }
                HostDealMessage extraOutMessage = new HostDealMessage(_dealer.Id, extraMessage);
                DispatchMessage(extraOutMessage);
                // The high bidder leads the first trick; a hand of more than six must bury the
                // excess first.
                _leader = _highBidder;
                _currentTarget = _leader;
                if (_currentTarget.Hand.Count > 6)
                {
                    HostBuryRequestMessage buryMessage = new HostBuryRequestMessage(_currentTarget.Id);
                    DispatchMessage(buryMessage);
                }
                else
                {
                    _allowOff = true;
                    HostPlayRequestMessage playMessage = new HostPlayRequestMessage(_currentTarget.Id, _allowOff);
                    DispatchMessage(playMessage);
                }
            }
        }

        /// <summary>
        /// Accepts a bury only from the seat being asked and only if every buried card is in its
        /// hand. The cards leave the hand, and the same seat is then asked to play under the
        /// current _allowOff.
        /// </summary>
        protected void ReceiveBury(PlayerBuryMessage buryMessage)
        {
            if (buryMessage.Player == _currentTarget.Id &&
                buryMessage.Buried != null &&
                buryMessage.Buried.All(c => _currentTarget.Hand.Contains(c)))
            {
                foreach (int card in buryMessage.Buried)
                {
                    _currentTarget.Hand.Remove(card);
                }
                HostBuryMessage hostBuryMessage = new HostBuryMessage(buryMessage.Player, buryMessage.Buried);
                DispatchMessage(hostBuryMessage);
                HostPlayRequestMessage playMessage = new HostPlayRequestMessage(_currentTarget.Id, _allowOff);
                DispatchMessage(playMessage);
            }
        }

        /// <summary>
        /// Handles one card from the seat being asked. The lead sets whether off-suit cards may
        /// follow, and following seats that cannot follow are skipped. When the turn comes back to
        /// the leader the trick is scored; after the last trick the hand is scored and the match
        /// either deals again or ends.
        /// </summary>
        protected void ReceiveCard(PlayerCardMessage cardMessage)
        {
            if (cardMessage.Id == _currentTarget.Id)
            {
                // Only the lead can clear _allowOff: leading a trump means every later card in the
                // trick must be trump.
                if (_currentTarget == _leader && _allowOff)
                {
                    _allowOff = !isTrump(cardMessage.Card, _trump);
                }
                // A non-trump card after a trump lead is refused; the turn does not move, and the
                // same seat is asked again below.
                if (_allowOff || isTrump(cardMessage.Card, _trump))
                {
                    int cardIndex = _currentTarget.Hand.IndexOf(cardMessage.Card);
                    _currentTarget.CurrentPlay = new List<int>() { cardMessage.Card };
                    // The card is taken out of the hand and broadcast only if the hand holds it.
                    if (0 <= cardIndex && cardIndex < _currentTarget.Hand.Count)
                    {
                        _currentTarget.Hand.RemoveAt(cardIndex);
                        HostPlayCardMessage hostPlayMessage = new HostPlayCardMessage(_currentTarget.Id, cardMessage.Card);
                        DispatchMessage(hostPlayMessage);
                    }
                    _currentTarget = _currentTarget.Left;
                    // Following seats are skipped while they hold no trump after a trump lead or
                    // have no cards, stopping at the leader. A skipped seat's hand is cleared and
                    // its CurrentPlay becomes 52, which isTrump never counts (52 / 13 is 4, 52 %
                    // 13 is 0), so it takes no part in scoring.
                    while (((!_allowOff && isOut(_currentTarget, _trump)) || _currentTarget.Hand.Count == 0) && _currentTarget != _leader)
                    {
                        _currentTarget.Hand.Clear();
                        _currentTarget.CurrentPlay = new List<int>() { 52 };
                        HostPlayerOutMessage playerOutMessage = new HostPlayerOutMessage(_currentTarget.Id);
                        DispatchMessage(playerOutMessage);
                        _currentTarget = _currentTarget.Left;
                    }
                }
                if (_currentTarget != _leader)
                {
                    // A seat holding more than six cards must bury before it plays.
                    if (_currentTarget.Hand.Count > 6)
                    {
                        HostBuryRequestMessage buryMessage = new HostBuryRequestMessage(_currentTarget.Id);
                        DispatchMessage(buryMessage);
                    }
                    else
                    {
                        HostPlayRequestMessage playMessage = new HostPlayRequestMessage(_currentTarget.Id, _allowOff);
                        DispatchMessage(playMessage);
                    }
                }
                else
                {
                    // Trick complete: the highest trump rank wins, and a tie goes to the card of
                    // the trump suit itself; if no trump was played, the leader keeps the lead.
                    // Example with trump 0: cards 3 and 29 both have rank 3, and 3 wins because
                    // its suit is 0.
                    _currentTarget = null;
                    IPlayer nextLead = _leader;
                    int high = -1;
                    int points = 0;
                    for (int i = 0; i < _player.Length; i++)
                    {
                        if (isTrump(_player[i].CurrentPlay[0], _trump))
                        {
                            int rank = _player[i].CurrentPlay[0] % 13;
                            int suit = _player[i].CurrentPlay[0] / 13;
                            if (rank > high || (rank == high && suit == _trump))
                            {
                                high = rank;
                                nextLead = _player[i];
                            }
                            // Rank 0 of trump scores one for the team that played it; ranks 8, 9
                            // and 12 score one and rank 3 scores five for the trick winner. With
                            // both rank-3 trumps counted, the scoring cards total 1 + 3 + 10 = 14
                            // per hand.
                            if (rank == 0)
                            {
                                _currentHand[_player[i].Team]++;
                            }
                            else if (rank == 8 || rank == 9 || rank == 12)
                            {
                                points += 1;
                            }
                            else if (rank == 3)
                            {
                                points += 5;
                            }
                        }
                    }
                    _currentHand[nextLead.Team] += points;
                    // Team one is always seat 0 and the seat two places on, team two the other
                    // pair, with each score taken by that pair's team.
                    Guid[] teamOne = { _player[0].Id, _player[0].Left.Left.Id };
                    Guid[] teamTwo = { _player[0].Left.Id, _player[0].Left.Left.Left.Id };
                    HostRoundPointsMessage roundPointsMessage = new HostRoundPointsMessage(teamOne, _currentHand[_player[0].Team], teamTwo, _currentHand[_player[0].Left.Team], nextLead.Id);
                    DispatchMessage(roundPointsMessage);
                    for (int i = 0; i < _player.Length; i++)
                    {
                        _player[i].CurrentPlay = null;
                    }
                    // An empty hand for the seat that led this trick marks the end of the hand;
                    // otherwise the trick winner leads the next trick.
                    if (_leader.Hand.Count > 0)
                    {
                        _leader = nextLead;
                        _currentTarget = _leader;
                        _allowOff = true;
                        HostPlayRequestMessage playMessage = new HostPlayRequestMessage(_currentTarget.Id, _allowOff);
                        DispatchMessage(playMessage);
                    }
                    else
                    {
                        // Scoring for the bidding team: taking all 14 points on a bid of 14 or
                        // more pays 28 doubled for each step above 14 (bid 16 gives 4 × 28 = 112).
                        // Making the bid otherwise adds the points taken. Failing loses the bid
                        // below 15, or 14 doubled per step above 14 from 15 up (bid 15 loses 28).
                        // The other team always adds what it took.
                        if (_currentHand[_highBidder.Team] == 14 && _bid >= 14)
                        {
                            _totalPoints[_highBidder.Team] += (int)Math.Pow(2, _bid - 14) * 28;
                        }
                        else if (_currentHand[_highBidder.Team] >= _bid)
                        {
                            _totalPoints[_highBidder.Team] += _currentHand[_highBidder.Team];
                        }
                        else
                        {
                            if (_bid < 15)
                            {
                                _totalPoints[_highBidder.Team] -= _bid;
                            }
                            else
                            {
                                _totalPoints[_highBidder.Team] -= (int)Math.Pow(2, _bid - 14) * 14;
                            }
                        }
                        _totalPoints[_highBidder.Left.Team] += _currentHand[_highBidder.Left.Team];
                        Guid[] team1 = {
                                   _player[0].Id,
                                   _player[0].Left.Left.Id
                               };
                        Guid[] team2 = {
                                   _player[0].Left.Id,
                                   _player[0].Left.Left.Left.Id
                               };
                        HostHandPointsMessage handPointsMessage = new HostHandPointsMessage(team1, _totalPoints[_player[0].Team], team2, _totalPoints[_player[0].Left.Team]);
                        DispatchMessage(handPointsMessage);
                        // Until a team reaches WinPoint, the deal passes left and a new round
                        // starts.
                        if (_totalPoints[0] < Parameters.WinPoint && _totalPoints[1] < Parameters.WinPoint)
                        {
                            _dealer = _dealer.Left;
                            StartRound();
                        }
                        else
                        {
                            // win and lose are both false on a tie at or above WinPoint;
                            // victorious always lists seat 0's team, and win and lose give its
                            // outcome.
                            bool win = _totalPoints[0] >= Parameters.WinPoint && _totalPoints[0] > _totalPoints[1];
                            bool lose = _totalPoints[1] >= Parameters.WinPoint && _totalPoints[1] > _totalPoints[0];
                            Guid[] victorious = {
                                     _player[0].Id,
                                     _player[0].Left.Left.Id
                                 };
                            Guid[] vanquished = {
                                     _player[0].Left.Id,
                                     _player[0].Left.Left.Left.Id
                                 };
                            HostGameCompleteMessage gameCompleteMessage = new HostGameCompleteMessage(victorious, win, vanquished, lose);
                            DispatchMessage(gameCompleteMessage);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// A card is trump when its suit is the trump suit, or when it is the rank-3 card of the
        /// other suit with the same parity (suits 0 and 2, or 1 and 3). Example with trump 1: card
        /// 42 is suit 3, rank 3, so it is trump, and card 16 is trump as its suit is 1.
        /// </summary>
        public static bool isTrump(int card, int trump)
        {
            if (card / 13 == trump || (card % 13 == 3 && card / 13 % 2 == trump % 2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when the player holds no trump, including when the hand is empty.
        /// </summary>
        public static bool isOut(IPlayer player, int trump)
        {
            foreach (int card in player.Hand)
            {
                if (isTrump(card, trump))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Orders two cards under a trump suit: 1 when lh wins, -1 when rh wins, 0 when neither
        /// beats the other. Trump beats non-trump, two non-trumps tie, and two trumps compare by
        /// rank and then by which one belongs to the trump suit, matching the trick scoring in
        /// ReceiveCard.
        /// </summary>
        public static int CompareCards(int lh, int rh, int suit)
        {
            bool lhIsTrump = isTrump(lh, suit);
            bool rhIsTrump = isTrump(rh, suit);
            if (lhIsTrump && !rhIsTrump)
                return 1;
            if (!lhIsTrump && rhIsTrump)
                return -1;
            if (!lhIsTrump && !rhIsTrump)
                return 0;
            if (lh % 13 > rh % 13)
                return 1;
            else if (lh % 13 < rh % 13)
                return -1;
            if (lh / 13 == suit)
                return 1;
            else if (rh / 13 == suit)
                return -1;
            else
                return 0;
        }
    }
}
