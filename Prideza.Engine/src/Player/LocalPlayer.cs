/*
 * LocalPlayer stands for the person at this machine: host messages are queued, turned one at a
 * time into UI event arguments, and raised through UIEvent. The UI's choices come back through the
 * Send handlers, which build player messages and pass them to the match. Incoming messages go into
 * a locked queue through ReceiveMessage or SendMessage. A caller must keep calling
 * ProcessNextMessage, which starts a BackgroundWorker for the head message only when no other
 * worker is running. Play requests and suit calls handled on that worker set fields that SendCard
 * later checks, so card choices depend on which messages were processed before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prideza.Network;
using Prideza.Network.HostMessages;
using Prideza.Events;
using System.ComponentModel;
using Prideza.Network.PlayerMessages;
using Prideza.Engine.Match;

namespace Prideza.Engine.Player
{
    public class LocalPlayer : IPlayer
    {
        /// <summary>
        /// Set to a fresh Guid in the constructor and compared with the ids in host messages to
        /// decide whether a request is aimed at this player.
        /// </summary>
        private Guid _id;
        /// <summary>
        /// Seat ring: walking Left from this player reaches the other seats, which
        /// GetRelativePosition and the deal handling rely on.
        /// </summary>
        private IPlayer _left;
        private List<int> _hand;
        /// <summary>
        /// Holds the single card sent by SendCard and is reset to null when round points arrive.
        /// </summary>
        private List<int> _currentPlay;
        private int _team;
        /// <summary>
        /// Called suit taken from the last HostSuit message; SendCard uses it for its trump check.
        /// </summary>
        private int _suit;
        private IMatch _match;
        /// <summary>
        /// Shared by the threads that enqueue and by ProcessNextMessage; every access here locks on
        /// the queue itself.
        /// </summary>
        private Queue<Message> _eventQueue;
        /// <summary>
        /// Waiting means no worker is running. It is set to Running before a worker starts and back
        /// to Waiting when that worker completes, so ProcessNextMessage runs one worker at a time.
        /// </summary>
        private RunState _currentRunState;
        private Profile _networkProfile;
        private string _defaultName;

        /// <summary>
        /// Player id from the latest play request. SendCard sends only while it equals this
        /// player's Id.
        /// </summary>
        private Guid currentTarget;
        /// <summary>
        /// CanOff flag from the latest play request; when false, only trump may be played.
        /// </summary>
        private bool offAllowed;

        /// <summary>
        /// Raised from receiver_DoWork, which BackgroundWorker runs on a thread-pool thread, so
        /// handlers that touch UI must marshal themselves.
        /// </summary>
        public event System.EventHandler<System.EventArgs> UIEvent;


        #region IPlayer Members

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public IPlayer Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public List<int> Hand
        {
            // Created empty on first read, so callers can count or add without a null check unless
            // it was set to null.
            get
            {
                if (_hand == null)
                {
                    _hand = new List<int>();
                }
                return _hand;
            }
            set { _hand = value; }
        }

        public List<int> CurrentPlay
        {
            get { return _currentPlay; }
            set { _currentPlay = value; }
        }

        public int Team
        {
            get { return _team; }
            set { _team = value; }
        }

        public string Name
        {
            get
            {
                if (_networkProfile != null)
                {
                    return _networkProfile.ScreenName;
                }
                else
                {
                    // The random bank name is cached in _defaultName, so later reads return the
                    // same name.
                    if (String.IsNullOrEmpty(_defaultName))
                    {
                        var randomizer = new Random();
                        _defaultName = AIPlayer.AINameBank[randomizer.Next(AIPlayer.AINameBank.Count)];
                    }
                    return _defaultName;
                }
            }
            // Assignments are ignored; the name always comes from the profile or the cached bank
            // name.
            set {}
        }

        public int Suit
        {
            get
            {
                return _suit;
            }
            set
            {
                _suit = value;
            }
        }

        public void SendMessage(Message outgoingMessage)
        {
            // Sending to a local player is the same as receiving: the message joins this player's
            // own queue.
            ReceiveMessage(outgoingMessage);
        }

        public void ReceiveMessage(Message incomingMessage)
        {
            // Add the message to the processing queue
            lock (_eventQueue)
            {
                _eventQueue.Enqueue(incomingMessage);
            }
        }

        /// <summary>
        /// Dequeues at most one message per call, and only while no worker is running; otherwise
        /// the message stays queued for a later call.
        /// </summary>
        public void ProcessNextMessage()
        {
            lock (_eventQueue)
            {
                if (_eventQueue.Count > 0 && _currentRunState == RunState.Waiting)
                {
                    // Asynchronous Worker to handle Network Events
                    BackgroundWorker receiver = new BackgroundWorker();
                    receiver.DoWork += new DoWorkEventHandler(receiver_DoWork);
                    receiver.RunWorkerCompleted += new RunWorkerCompletedEventHandler(receiver_Completed);
                    _currentRunState = RunState.Running;
                    // Running is set inside the lock before the worker starts, so a concurrent
                    // call sees the new state and cannot start a second worker.
                    receiver.RunWorkerAsync(_eventQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Maps each host message to event arguments. Message types with no case, and bury or suit
        /// requests aimed at another player, leave EventArgs.Empty, so no event is raised for them.
        /// </summary>
        private void receiver_DoWork(object sender, DoWorkEventArgs e)
        {
            Message msg = (Message)e.Argument;
            EventArgs eventArgs = EventArgs.Empty;
            // Messages that carry no player keep the Self default.
            PlayerPosition position = PlayerPosition.Self;
            switch (msg.MessageType)
            {
                case MessageType.GameAbandon:
                    eventArgs = new GameAbandoned();
                    break;
                case MessageType.HostBury:
                    var buryMessage = (HostBuryMessage)msg;
                    position = GetRelativePosition(buryMessage.Player);
                    eventArgs = new BuryEventArgs(position, buryMessage.Buried);
                    break;
                case MessageType.HostBuryRequest:
                    var buryRequestMessage = (HostBuryRequestMessage)msg;
                    if (buryRequestMessage.Player == this.Id)
                    {
                        eventArgs = new BuryRequestEventArgs();
                    }
                    break;
                case MessageType.HostBidRequest:
                    var bidRequestMessage = (HostBidRequestMessage)msg;
                    // The second argument tells the UI whether this player is the one asked to
                    // bid. The last is true when the bidder is this player or the one two seats
                    // left (Left.Left); for example, a request for the partner across gives false
                    // then true.
                    eventArgs = new BidRequestedEventArgs(bidRequestMessage.Id, this.Id == bidRequestMessage.Id, bidRequestMessage.Minimum, bidRequestMessage.CanPass,
                        this.Id == bidRequestMessage.Id || bidRequestMessage.Id == Left.Left.Id);
                    break;
                case MessageType.HostCullHand:
                    var cullMessage = (HostCullHandMessage)msg;
                    position = GetRelativePosition(cullMessage.CulledId);
                    eventArgs = new CardsCulledEventArgs(position, cullMessage.IsDealer, cullMessage.CulledHand.ToList());
                    break;
                case MessageType.HostDealCards:
                    var dealMessage = (HostDealMessage)msg;
                    position = GetRelativePosition(dealMessage.DealtTo);
                    // Walks the seat ring to read the receiving player's hand count. The DealtTo
                    // id must be in the ring, because the loop has no other exit.
                    IPlayer cardsDealtTo = this;
                    while (cardsDealtTo.Id != dealMessage.DealtTo)
                    {
                        cardsDealtTo = cardsDealtTo.Left;
                    }
                    eventArgs = new CardsDealtEventArgs(position, cardsDealtTo.Hand.Count, dealMessage.CardsDealt);
                    break;
                case MessageType.HostGameComplete:
                    var gameCompleteMessage = (HostGameCompleteMessage)msg;
                    bool thisTeamWon, otherTeamWon;
                    // A player not listed in RedTeam is treated as blue, so red and blue results
                    // swap into this team and the other team.
                    if (gameCompleteMessage.RedTeam.Contains(this.Id))
                    {
                        thisTeamWon = gameCompleteMessage.RedTeamWin;
                        otherTeamWon = gameCompleteMessage.BlueTeamWin;
                    }
                    else
                    {
                        thisTeamWon = gameCompleteMessage.BlueTeamWin;
                        otherTeamWon = gameCompleteMessage.RedTeamWin;
                    }
                    eventArgs = new GameCompleteEventArgs(thisTeamWon, otherTeamWon);
                    break;
                case MessageType.HostHandPoints:
                    var handPointsMessage = (HostHandPointsMessage)msg;
                    int thisTeamHand = 0;
                    int otherTeamHand = 0;
                    if (handPointsMessage.RedTeam.Contains(this.Id))
                    {
                        thisTeamHand = handPointsMessage.RedTeamScore;
                        otherTeamHand = handPointsMessage.BlueTeamScore;
                    }
                    else
                    {
                        thisTeamHand = handPointsMessage.BlueTeamScore;
                        otherTeamHand = handPointsMessage.RedTeamScore;
                    }
                    eventArgs = new TotalPointsEventArgs(thisTeamHand, otherTeamHand);
                    break;
                case MessageType.HostHighBid:
                    var highBidMessage = (HostHighBidMessage)msg;
                    eventArgs = new BidPlacedEventArgs(highBidMessage.FromPlayer, highBidMessage.BidValue);
                    break;
                case MessageType.HostPlayCard:
                    var playMessage = (HostPlayCardMessage)msg;
                    position = GetRelativePosition(playMessage.Player);
                    eventArgs = new CardPlayedEventArgs(position, playMessage.CardPlayed);
                    break;
                case MessageType.HostPlayerOut:
                    var outMessage = (HostPlayerOutMessage)msg;
                    position = GetRelativePosition(outMessage.Player);
                    eventArgs = new PlayerOutEventArgs(position);
                    break;
                case MessageType.HostPlayRequest:
                    var requestMessage= (HostPlayRequestMessage)msg;
                    position = GetRelativePosition(requestMessage.Id);
                    eventArgs = new CardRequestedEventArgs(position, requestMessage.CanOff);
                    // Stores the request's target and off flag so SendCard can check a later card
                    // choice. This runs on the worker before UIEvent is raised.
                    GetCard(requestMessage);
                    break;
                case MessageType.HostRoundPoints:
                    var roundPointsMessage = (HostRoundPointsMessage)msg;
                    int thisTeamPoints = 0;
                    int otherTeamPoints = 0;
                    if (roundPointsMessage.RedTeam.Contains(this.Id))
                    {
                        thisTeamPoints = roundPointsMessage.RedTeamPoints;
                        otherTeamPoints = roundPointsMessage.BlueTeamPoints;
                    }
                    else
                    {
                        thisTeamPoints = roundPointsMessage.BlueTeamPoints;
                        otherTeamPoints = roundPointsMessage.RedTeamPoints;
                    }
                    // The round is over, so the card recorded for it is dropped.
                    _currentPlay = null;
                    position = GetRelativePosition(roundPointsMessage.RoundWinner);
                    eventArgs = new RoundPointsEventArgs(thisTeamPoints, otherTeamPoints, position);
                    break;
                case MessageType.HostSuit:
                    var suitMessage = (HostSuitMessage)msg;
                    position = GetRelativePosition(suitMessage.Bidder);
                    eventArgs = new SuitCalledEventArgs(suitMessage.Suit, suitMessage.Bid, position);
                    // Saves the called suit so SendCard's trump check uses it.
                    SuitChosen(suitMessage);
                    break;
                case MessageType.HostSuitRequest:
                    var suitRequestMessage = (HostSuitRequestMessage)msg;
                    if (suitRequestMessage.Id == this.Id)
                    {
                        eventArgs = new SuitRequestedEventArgs();
                    }
                    break;
                default:
                    break;
            }
            // The Empty reference marks messages with nothing to report. Handlers run inside
            // DoWork, so the worker does not complete, and the next message does not start, until
            // they return.
            if (this.UIEvent != null && eventArgs != EventArgs.Empty)
            {
                this.UIEvent(this, eventArgs);
            }
        }

        private void receiver_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Returning to Waiting lets the next ProcessNextMessage call start the following
            // queued message.
            _currentRunState = RunState.Waiting;
        }

        public IMatch Match
        {
            get
            {
                return _match;
            }
            set
            {
                _match = value;
            }
        }

        /// <summary>
        /// Left is not set here; the seat ring must be linked before any message that needs a
        /// relative position is handled.
        /// </summary>
        public LocalPlayer(IMatch match, Profile playerProfile)
        {
            _match = match;
            this._id = Guid.NewGuid();
            _eventQueue = new Queue<Message>();
            _currentRunState = RunState.Waiting;
            _networkProfile = playerProfile;
        }

        public void SendBid(object sender, BidSelectedEventArgs e)
        {
            // The bid is forwarded as chosen; any check on its value happens elsewhere.
            var bidMsg = new PlayerBidMessage(this.Id, e.Bid);
            this.Match.SendMessage(bidMsg);
        }

        public void SendSuit(object sender, SuitSelectedEventArgs e)
        {
            var suitMsg = new PlayerSuitMessage(this.Id, e.Suit);
            this.Match.SendMessage(suitMsg);
        }

        public void SendCard(object sender, CardSelectedEventArgs e)
        {
            // A card is sent only if it is in the hand, the request named this player, and it is
            // either trump for the called suit or off-suit cards are allowed. If any check fails,
            // the selection is dropped and no message is sent. One card is sent per request.
            if (Hand.Contains(e.Card) && 
                (offAllowed || LocalMatch.isTrump(e.Card,_suit)) &&
                this.currentTarget == this.Id)
            {
                // Clearing the target first means a second selection for the same request fails
                // the id check and sends nothing.
                this.currentTarget = Guid.Empty;
                // Records the played card as a one-element list.
                _currentPlay = new List<int>(new int[] { e.Card});
                var cardMsg = new PlayerCardMessage(this.Id, e.Card);
                this.Match.SendMessage(cardMsg);
            }
        }

        public void SendBury(object sender, BuryCardsSelectedEventArgs e)
        {
            // The buried cards are forwarded without checking them against the hand.
            var buryMsg = new PlayerBuryMessage(this.Id, e.Buried);
            this.Match.SendMessage(buryMsg);
        }

        protected void GetCard(HostPlayRequestMessage playMessage)
        {
            // Recorded even when the request names another player; then currentTarget differs from
            // Id and SendCard refuses to send.
            currentTarget = playMessage.Id;
            offAllowed = playMessage.CanOff;
        }

        protected void SuitChosen(HostSuitMessage suitMessage)
        {
            // Goes through the Suit property, which only stores the value.
            this.Suit = suitMessage.Suit;
        }

        /// <summary>
        /// Seats are found by walking Left from this player: one step is Left, two is Across,
        /// three is Right. Any id not found in those three steps, including this player's
        /// own, maps to Self. Left, Left.Left and Left.Left.Left must all be set before any
        /// positioned message is handled.
        /// </summary>
        protected PlayerPosition GetRelativePosition(Guid id)
        {
            // Example: if the id matches Left.Left.Id but not Left.Id, the result is Across.
            if (Left.Id == id)
            {
                return PlayerPosition.Left;
            }
            else if (Left.Left.Id == id)
            {
                return PlayerPosition.Across;
            }
            else if (Left.Left.Left.Id == id)
            {
                return PlayerPosition.Right;
            }
            else
            {
                return PlayerPosition.Self;
            }
        }

        /// <summary>
        /// Unlike GetRelativePosition, this tolerates missing seats and returns a fixed label when
        /// a link in the ring is null; Self and any other value return this player's own Name.
        /// </summary>
        public string GetPlayerName(PlayerPosition position)
        {
            switch (position)
            {
                case PlayerPosition.Left:
                    if (Left == null) return "Opponent 1";
                    return Left.Name;

                case PlayerPosition.Across:
                    if (Left == null || Left.Left == null) return "Partner";
                    return Left.Left.Name;

                case PlayerPosition.Right:
                    if (Left == null || Left.Left == null || Left.Left.Left == null) return "Opponent 2";
                    return Left.Left.Left.Name;

                case PlayerPosition.Self:
                default:
                    return this.Name;
            }
        }

        #endregion
    }
}
