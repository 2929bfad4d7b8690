/*
 * Defines the contract between a card game engine and its players or UI. It includes a seat enum,
 * a name-lookup delegate, and the IPlayResponder interface. It also holds the EventArgs classes
 * that carry bids, suit calls, deals, culls, burials, card plays, scores and game endings. Each
 * args class keeps its constructor values in private fields behind get-only properties, so
 * receivers cannot reassign them. Players are identified by PlayerPosition in most args but by a
 * Guid in BidRequestedEventArgs and BidPlacedEventArgs.
 */
using System;
using System.Collections.Generic;


namespace Prideza.Events
{
    /// <summary>
    /// Turns a seat into a display name; IPlayResponder exposes it as a settable property, so
    /// whoever drives the responder supplies the lookup.
    /// </summary>
    public delegate string GetPlayerNameDelegate(PlayerPosition position);

    /// <summary>
    /// No explicit values are given, so by enum order Self is 0, Across 1, Left 2, Right 3 and
    /// Center 4; any code that casts these to integers depends on this order.
    /// </summary>
    public enum PlayerPosition
    {
        Self, Across, Left, Right, Center
    }

    /// <summary>
    /// Notifications come in through UIEvent, and the responder sends each decision back through
    /// one of four events, one per phase noted beside it.
    /// </summary>
    public interface IPlayResponder
    {
        /// <summary>
        /// The parameter is the base EventArgs type, so the only way to tell, for example, a
        /// BidRequestedEventArgs from a CardPlayedEventArgs is the runtime type of e.
        /// </summary>
        void UIEvent(object sender, EventArgs e);
        /// <summary>
        /// Has a setter as well as a getter, so the lookup can be assigned or replaced after the
        /// responder is created.
        /// </summary>
        GetPlayerNameDelegate GetPlayerName { get; set; }

        // bidphase
        event EventHandler<BidSelectedEventArgs> BidPlaced;

        // suitphase
        event EventHandler<SuitSelectedEventArgs> SuitPlaced;

        // cardphase
        event EventHandler<CardSelectedEventArgs> CardSelected;

        // burying
        event EventHandler<BuryCardsSelectedEventArgs> BuryCardsSelected;

    }

    #region Bidding

    /// <summary>
    /// Reports the called suit together with the winning bid amount and the seat that made it; the
    /// suit is a plain Int32 code.
    /// </summary>
    public class SuitCalledEventArgs : EventArgs
    {
        private Int32 _suit;
        private Int32 _highBid;
        private PlayerPosition _highBidder;

        public Int32 Suit
        {
            get { return _suit; }
        }

        public Int32 HighBid
        {
            get { return _highBid; }
        }

        public PlayerPosition HighBidder
        {
            get { return _highBidder; }
        }

        public SuitCalledEventArgs(Int32 suit, Int32 highBid, PlayerPosition highBidder)
        {
            _suit = suit;
            _highBid = highBid;
            _highBidder = highBidder;
        }
    }

    /// <summary>
    /// Scores are split relative to the receiver, "your" team against the other team, along with
    /// the seat recorded as the round winner.
    /// </summary>
    public class RoundPointsEventArgs : EventArgs
    {
        private Int32 _yourTeamPoints;
        private Int32 _otherTeamPoints;
        private PlayerPosition _winner;

        public Int32 YourTeamPoints
        {
            get { return _yourTeamPoints; }
        }

        public Int32 OtherTeamPoints
        {
            get { return _otherTeamPoints; }
        }

        public PlayerPosition Winner
        {
            get { return _winner; }
        }

        public RoundPointsEventArgs(Int32 yourTeamPoints, Int32 otherTeamPoints, PlayerPosition winner)
        {
            _yourTeamPoints = yourTeamPoints;
            _otherTeamPoints = otherTeamPoints;
            _winner = winner;
        }
    }

    /// <summary>
    /// Announces which seat buried cards and which cards they were, as Int32 card codes.
    /// </summary>
    public class BuryEventArgs : EventArgs
    {
        private PlayerPosition _player;
        private List<Int32> _buried;

        public PlayerPosition Player
        {
            get { return _player; }
        }

        /// <summary>
        /// Returns the stored list itself, so a handler that changes it changes what every later
        /// handler of the same event sees.
        /// </summary>
        public List<Int32> Buried
        {
            get { return _buried; }
        }

        public BuryEventArgs(PlayerPosition player, List<Int32> buried)
        {
            _player = player;
            // Copies the list, so the caller can clear or reuse its own list after raising the
            // event; a null list throws ArgumentNullException here.
            _buried = new List<int>(buried);
        }
    }

    public class CardSelectedEventArgs : EventArgs
    {
        private Int32 _card;

        public Int32 Card
        {
            get { return _card; }
        }

        public CardSelectedEventArgs(int card)
        {
            _card = card;
        }
    }

    /// <summary>
    /// The hand size is passed in separately rather than derived from CardsDealt, so the two values
    /// are only consistent if the caller makes them so.
    /// </summary>
    public class CardsDealtEventArgs : EventArgs
    {
        private PlayerPosition _cardsLocation;
        private Int32 _newHandSize;
        private List<Int32> _cardsDealt;

        public PlayerPosition CardsLocation
        {
            get { return _cardsLocation; }
        }

        public Int32 NewHandSize
        {
            get { return _newHandSize; }
        }

        public List<Int32> CardsDealt
        {
            get { return _cardsDealt; }
        }

        public CardsDealtEventArgs(PlayerPosition cardsLocation, int newHandSize, List<int> cardsDealt)
        {
            _cardsLocation = cardsLocation;
            _newHandSize = newHandSize;
            // Keeps the caller's list reference without copying, so later changes to that list are
            // visible through CardsDealt.
            _cardsDealt = cardsDealt;
        }
    }

    public class TotalPointsEventArgs : EventArgs
    {
        private Int32 _yourTeamPoints;
        private Int32 _otherTeamPoints;

        public Int32 YourTeamPoints
        {
            get { return _yourTeamPoints; }
        }

        public int OtherTeamPoints
        {
            get { return _otherTeamPoints; }
        }

        public TotalPointsEventArgs(int yourTeamPoints, int otherTeamPoints)
        {
            _yourTeamPoints = yourTeamPoints;
            _otherTeamPoints = otherTeamPoints;
        }
    }

    /// <summary>
    /// Carries no data; the type alone signals the request.
    /// </summary>
    public class SuitRequestedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries no data; the type alone is the signal.
    /// </summary>
    public class PlayerRegisteredEventArgs : EventArgs
    {
    
    }

    #endregion

    /// <summary>
    /// Gives the seat whose hand was culled, whether that seat is the dealer, and the resulting
    /// hand.
    /// </summary>
    public class CardsCulledEventArgs : EventArgs
    {
        private PlayerPosition _playerCulled;
        private bool _isDealer;
        private List<Int32> _culledHand;

        public PlayerPosition PlayerCulled
        {
            get { return _playerCulled; }
        }

        public bool IsDealer
        {
            get { return _isDealer; }
        }

        public List<Int32> CulledHand
        {
            get { return _culledHand; }
        }

        public CardsCulledEventArgs(PlayerPosition playerCulled, bool isDealer, List<int> culledHand)
        {
            _playerCulled = playerCulled;
            _isDealer = isDealer;
            // Stores the reference as given, unlike the bury args, so the caller's later edits
            // show through CulledHand.
            _culledHand = culledHand;
        }
    }

    public class CardPlayedEventArgs : EventArgs
    {
        private PlayerPosition _player;
        private Int32 _cardPlayed;

        public PlayerPosition Player
        {
            get { return _player; }
        }

        public Int32 CardPlayed
        {
            get { return _cardPlayed; }
        }

        public CardPlayedEventArgs(PlayerPosition player, int cardPlayed)
        {
            _player = player;
            _cardPlayed = cardPlayed;
        }
    }

    public class PlayerOutEventArgs : EventArgs
    {
        private PlayerPosition _position;

        public PlayerPosition Position
        {
            get { return _position; }
        }

        public PlayerOutEventArgs(PlayerPosition position)
        {
            _position = position;
        }
    }

    public class SuitSelectedEventArgs : EventArgs
    {
        private int _suit;

        public int Suit
        {
            get { return _suit; }
        }

        public SuitSelectedEventArgs(int suit)
        {
            _suit = suit;
        }
    }

    public class BuryRequestEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries no data; receiving this type is the whole message.
    /// </summary>
    public class GameAbandoned : EventArgs
    {
    }

    /// <summary>
    /// The responder's own burial choice, raised through IPlayResponder.BuryCardsSelected;
    /// BuryEventArgs is the notification form of the same information.
    /// </summary>
    public class BuryCardsSelectedEventArgs : EventArgs
    {
        private List<Int32> _buried;

        public List<Int32> Buried
        {
            get { return _buried; }
        }

        public BuryCardsSelectedEventArgs(List<Int32> buried)
        {
            // Copies the list as BuryEventArgs does, so the responder can reuse its selection list
            // after raising the event.
            _buried = new List<int>(buried);
        }
    }

    /// <summary>
    /// Addressed by Guid rather than PlayerPosition, so a receiver compares Target against its own
    /// identifier to see whether the request is for it.
    /// </summary>
    public class BidRequestedEventArgs : EventArgs
    {
        #region Properties

        private Guid _target;

        public Guid Target
        {
            get { return _target; }
        }

        private bool _canBid;

        public bool CanBid
        {
            get { return _canBid; }
        }

        private Int32 _minimum;

        public Int32 Minimum
        {
            get { return _minimum; }
        }

        private bool _canPass;

        public bool CanPass
        {
            get { return _canPass; }
        }

        private bool _ourTeam;

        public bool OurTeam
        {
            get { return _ourTeam; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// No checks tie the flags together; for example, canBid false with minimum 25 is accepted
        /// and stored as given.
        /// </summary>
        public BidRequestedEventArgs(Guid target, bool canBid, int minimum, bool canPass, bool ourTeam)
        {
            _target = target;
            _canBid = canBid;
            _minimum = minimum;
            _canPass = canPass;
            _ourTeam = ourTeam;
        }

        #endregion
    }

    /// <summary>
    /// Carries only the amount because the responder raising BidPlaced is the bidder;
    /// BidPlacedEventArgs adds the bidder's Guid for broadcasting.
    /// </summary>
    public class BidSelectedEventArgs : EventArgs
    {
        private int _bid;

        public int Bid
        {
            get { return _bid; }
        }

        public BidSelectedEventArgs(int bid)
        {
            _bid = bid;
        }
    }

    public class CardRequestedEventArgs : EventArgs
    {
        private PlayerPosition _player;
        private bool _allowOff;

        public PlayerPosition Player
        {
            get { return _player; }
        }

        public bool AllowOff
        {
            get { return _allowOff; }
        }

        /// <summary>
        /// Both values are stored as given; nothing here limits which seat may be asked.
        /// </summary>
        public CardRequestedEventArgs(PlayerPosition player, bool allowOff)
        {
            _player = player;
            _allowOff = allowOff;
        }
    }

    public class GameCompleteEventArgs : EventArgs
    {
        private bool _yourTeamWin;
        private bool _theirTeamWin;

        public bool YourTeamWin
        {
            get { return _yourTeamWin; }
        }

        public bool TheirTeamWin
        {
            get { return _theirTeamWin; }
        }

        /// <summary>
        /// The two flags are independent, so both true or both false can be constructed.
        /// </summary>
        public GameCompleteEventArgs(bool yourTeam, bool theirTeam)
        {
            _yourTeamWin = yourTeam;
            _theirTeamWin = theirTeam;
        }
    }

    public class BidPlacedEventArgs : EventArgs
    {
        private Guid _bidder;

        public Guid Bidder
        {
            get { return _bidder; }
        }

        private Int32 _bid;

        public Int32 Bid
        {
            get { return _bid; }
        }

        public BidPlacedEventArgs(Guid bidder, int bid)
        {
            _bidder = bidder;
            _bid = bid;
        }
    }
}
