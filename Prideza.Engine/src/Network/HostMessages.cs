/*
 * Messages the host sends to seats during a match, from seating and dealing through bidding,
 * trump, burying, play and scoring. Each class takes its fields in a public constructor, keeps
 * them unchanged and exposes them through getters. Write puts the fields after the type byte that
 * Message.PrepareForTransport writes. The internal constructor taking a BinaryReader reads them
 * back in the same order by passing the reads as arguments to the public constructor, which C#
 * evaluates left to right. Message.ParseData picks that reading constructor from the type byte, so
 * the field order in Write and in the reading constructor must always change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prideza.Network.HostMessages
{
    /// <summary>
    /// Tells every seat who sits where.
    /// </summary>
    public class HostRegisterMessage : Message
    {
        /// <summary>
        /// The only one-byte field in this message; the Guid, seat and name follow it on the wire.
        /// </summary>
        private byte _gamerId;
        private Guid _id;
        private int _seat;
        private string _name;

        public HostRegisterMessage(byte gamerId, Guid id, int seat, string name)
        {
            _gamerId = gamerId;
            _id = id;
            _seat = seat;
            _name = name;
        }

        /// <summary>
        /// The reads run in order: one byte, 16 Guid bytes, a four-byte int, then a length-prefixed
        /// string, mirroring Write. Swapping two reads would shift every later field.
        /// </summary>
        internal HostRegisterMessage(BinaryReader reader)
            : this(reader.ReadByte(), ReadGuid(reader), reader.ReadInt32(), reader.ReadString())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostRegisterMessage; }
        }

        public byte GamerId
        {
            get { return _gamerId; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public int Seat
        {
            get { return _seat; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Example: with gamer id 2, seat 1 and name "Ann", the fields take 1 byte, 16 Guid bytes,
        /// 4 seat bytes and 4 string bytes (a one-byte length of 3, then the UTF-8 text). With the
        /// leading type byte that makes 26 bytes. BinaryWriter.Write throws on a null string, so
        /// the name must be set.
        /// </summary>
        protected override void Write(BinaryWriter writer)
        {
            writer.Write(_gamerId);
            WriteGuid(writer, _id);
            writer.Write(_seat);
            writer.Write(_name);
        }
    }

    /// <summary>
    /// A seat's new name, e.g. when the AI takes over a seat.
    /// </summary>
    public class HostPlayerNameChange : Message
    {
        private Guid _id;
        private string _name;

        public HostPlayerNameChange(Guid id, string name)
        {
            _id = id;
            _name = name;
        }

        /// <summary>
        /// Reads the Guid first and then the length-prefixed string, the order Write uses.
        /// </summary>
        internal HostPlayerNameChange(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadString())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.PlayerNameChange; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _id);
            writer.Write(_name);
        }
    }

    /// <summary>
    /// The shuffled deck and the dealer of the hand.
    /// </summary>
    public class HostDeckMessage : Message
    {
        private Guid _dealer;
        /// <summary>
        /// Holds the caller's array, not a copy. Deck returns this same array, so changing its
        /// elements changes what a later Write sends.
        /// </summary>
        private int[] _deck;

        public HostDeckMessage(Guid dealer, int[] deck)
        {
            _dealer = dealer;
            _deck = deck;
        }

        /// <summary>
        /// On the wire the deck is an int count followed by that many ints. ReadInts returns them
        /// as a list, and ToArray turns it back into the int[] the public constructor takes.
        /// </summary>
        internal HostDeckMessage(BinaryReader reader)
            : this(ReadGuid(reader), ReadInts(reader).ToArray())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.Deck; }
        }

        /// <summary>
        /// Holds the dealer's Guid.
        /// </summary>
        public Guid Id
        {
            get { return _dealer; }
        }

        public int[] Deck
        {
            get { return _deck; }
        }

        /// <summary>
        /// The dealer's 16 Guid bytes come first, then the count and the cards. An empty array
        /// sends only the count 0 and reads back as an empty array.
        /// </summary>
        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _dealer);
            WriteInts(writer, _deck);
        }
    }

    /// <summary>
    /// Cards dealt to one seat.
    /// </summary>
    public class HostDealMessage : Message
    {
        private Guid _dealtTo;
        /// <summary>
        /// The caller's list, held as is; CardsDealt hands out this same list.
        /// </summary>
        private List<int> _cards;

        public HostDealMessage(Guid dealtTo, List<int> cards)
        {
            _dealtTo = dealtTo;
            _cards = cards;
        }

        internal HostDealMessage(BinaryReader reader)
            : this(ReadGuid(reader), ReadInts(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostDealCards; }
        }

        public Guid DealtTo
        {
            get { return _dealtTo; }
        }

        public List<int> CardsDealt
        {
            get { return _cards; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _dealtTo);
            // Example: three cards give 16 Guid bytes, a count of 3 in 4 bytes and 12 card bytes,
            // which is 33 bytes with the type byte. An empty list sends only the count 0 and reads
            // back as an empty list.
            WriteInts(writer, _cards);
        }
    }

    /// <summary>
    /// Asks a seat to bid at least the minimum; -1 as the minimum leaves it unable to raise.
    /// </summary>
    public class HostBidRequestMessage : Message
    {
        private Guid _id;
        private int _minimum;
        private bool _canPass;

        public HostBidRequestMessage(Guid id, int minimum, bool canPass)
        {
            _id = id;
            _minimum = minimum;
            _canPass = canPass;
        }

        /// <summary>
        /// Reads the Guid, the minimum and the flag in Write's order. The minimum travels as a
        /// signed four-byte int, so -1 arrives as -1.
        /// </summary>
        internal HostBidRequestMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadInt32(), reader.ReadBoolean())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostBidRequest; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public int Minimum
        {
            get { return _minimum; }
        }

        public bool CanPass
        {
            get { return _canPass; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _id);
            writer.Write(_minimum);
            // The flag is a single byte, so the fields total 16 + 4 + 1 = 21 bytes.
            writer.Write(_canPass);
        }
    }

    /// <summary>
    /// The bid a seat placed.
    /// </summary>
    public class HostHighBidMessage : Message
    {
        private Guid _fromPlayer;
        private int _bidValue;

        public HostHighBidMessage(Guid fromPlayer, int bidValue)
        {
            _fromPlayer = fromPlayer;
            _bidValue = bidValue;
        }

        internal HostHighBidMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostHighBid; }
        }

        public Guid FromPlayer
        {
            get { return _fromPlayer; }
        }

        public int BidValue
        {
            get { return _bidValue; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _fromPlayer);
            // Guid then bid: 20 field bytes, 21 with the type byte.
            writer.Write(_bidValue);
        }
    }

    /// <summary>
    /// Asks the high bidder to call trump.
    /// </summary>
    public class HostSuitRequestMessage : Message
    {
        private Guid _id;

        public HostSuitRequestMessage(Guid id)
        {
            _id = id;
        }

        /// <summary>
        /// Only a Guid follows the type byte, 17 bytes in all.
        /// </summary>
        internal HostSuitRequestMessage(BinaryReader reader)
            : this(ReadGuid(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostSuitRequest; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _id);
        }
    }

    /// <summary>
    /// The trump suit called, with the winning bid and its bidder.
    /// </summary>
    public class HostSuitMessage : Message
    {
        private int _suit;
        private int _bid;
        private Guid _bidder;

        public HostSuitMessage(int suit, int bid, Guid bidder)
        {
            _suit = suit;
            _bid = bid;
            _bidder = bidder;
        }

        /// <summary>
        /// Unlike most messages here, the Guid comes last: suit and bid are read as two ints first,
        /// matching Write's order.
        /// </summary>
        internal HostSuitMessage(BinaryReader reader)
            : this(reader.ReadInt32(), reader.ReadInt32(), ReadGuid(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostSuit; }
        }

        public int Suit
        {
            get { return _suit; }
        }

        public int Bid
        {
            get { return _bid; }
        }

        public Guid Bidder
        {
            get { return _bidder; }
        }

        protected override void Write(BinaryWriter writer)
        {
            // Suit, bid, then bidder: 4 + 4 + 16 field bytes, 25 with the type byte.
            writer.Write(_suit);
            writer.Write(_bid);
            WriteGuid(writer, _bidder);
        }
    }

    /// <summary>
    /// A seat's hand once its non-trumps are culled.
    /// </summary>
    public class HostCullHandMessage : Message
    {
        private Guid _culledId;
        private bool _isDealer;
        /// <summary>
        /// The caller's list, held by reference; CulledHand returns the same list.
        /// </summary>
        private List<int> _culledHand;

        public HostCullHandMessage(Guid culledId, bool isDealer, List<int> culledHand)
        {
            _culledId = culledId;
            _isDealer = isDealer;
            _culledHand = culledHand;
        }

        /// <summary>
        /// Reads the Guid, the dealer flag as one byte, then the counted card list, as Write sends
        /// them.
        /// </summary>
        internal HostCullHandMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadBoolean(), ReadInts(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostCullHand; }
        }

        public Guid CulledId
        {
            get { return _culledId; }
        }

        public bool IsDealer
        {
            get { return _isDealer; }
        }

        public List<int> CulledHand
        {
            get { return _culledHand; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _culledId);
            writer.Write(_isDealer);
            // Example: a culled hand of 4 cards sends 16 + 1 + 4 + 16 bytes after the type byte,
            // 38 bytes in all.
            WriteInts(writer, _culledHand);
        }
    }

    /// <summary>
    /// Asks a seat holding more than six cards to bury down to six.
    /// </summary>
    public class HostBuryRequestMessage : Message
    {
        private Guid _player;

        public HostBuryRequestMessage(Guid player)
        {
            _player = player;
        }

        internal HostBuryRequestMessage(BinaryReader reader)
            : this(ReadGuid(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostBuryRequest; }
        }

        public Guid Player
        {
            get { return _player; }
        }

        protected override void Write(BinaryWriter writer)
        {
            // A lone Guid, 17 bytes with the type byte.
            WriteGuid(writer, _player);
        }
    }

    /// <summary>
    /// The cards a seat buried.
    /// </summary>
    public class HostBuryMessage : Message
    {
        private Guid _player;
        private List<int> _buried;

        public HostBuryMessage(Guid player, List<int> buried)
        {
            _player = player;
            _buried = buried;
        }

        /// <summary>
        /// The Guid, then an int count and that many buried cards; a count of 0 gives an empty
        /// list.
        /// </summary>
        internal HostBuryMessage(BinaryReader reader)
            : this(ReadGuid(reader), ReadInts(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostBury; }
        }

        public Guid Player
        {
            get { return _player; }
        }

        public List<int> Buried
        {
            get { return _buried; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _player);
            WriteInts(writer, _buried);
        }
    }

    /// <summary>
    /// Asks a seat to play a card; canOff allows a non-trump.
    /// </summary>
    public class HostPlayRequestMessage : Message
    {
        private Guid _id;
        private bool _canOff;

        public HostPlayRequestMessage(Guid id, bool canOff)
        {
            _id = id;
            _canOff = canOff;
        }

        /// <summary>
        /// Reads the Guid and then the one-byte canOff flag.
        /// </summary>
        internal HostPlayRequestMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadBoolean())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostPlayRequest; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public bool CanOff
        {
            get { return _canOff; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _id);
            // 16 Guid bytes and one flag byte, 18 bytes in all.
            writer.Write(_canOff);
        }
    }

    /// <summary>
    /// The card a seat played.
    /// </summary>
    public class HostPlayCardMessage : Message
    {
        private Guid _player;
        private int _card;

        public HostPlayCardMessage(Guid player, int card)
        {
            _player = player;
            _card = card;
        }

        /// <summary>
        /// Guid then the card as a four-byte int, the order Write uses.
        /// </summary>
        internal HostPlayCardMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostPlayCard; }
        }

        public Guid Player
        {
            get { return _player; }
        }

        public int CardPlayed
        {
            get { return _card; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _player);
            writer.Write(_card);
        }
    }

    /// <summary>
    /// A seat that is out of the trick.
    /// </summary>
    public class HostPlayerOutMessage : Message
    {
        private Guid _player;

        public HostPlayerOutMessage(Guid player)
        {
            _player = player;
        }

        /// <summary>
        /// A lone Guid, like the bury request.
        /// </summary>
        internal HostPlayerOutMessage(BinaryReader reader)
            : this(ReadGuid(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostPlayerOut; }
        }

        public Guid Player
        {
            get { return _player; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _player);
        }
    }

    /// <summary>
    /// The teams' points in the hand after a trick, and the trick's winner.
    /// </summary>
    public class HostRoundPointsMessage : Message
    {
        private Guid[] _redTeam;
        private int _redTeamPoints;
        private Guid[] _blueTeam;
        private int _blueTeamPoints;
        /// <summary>
        /// The Guid of the seat that took the trick, written last.
        /// </summary>
        private Guid _roundWinner;

        public HostRoundPointsMessage(Guid[] redTeam, int redTeamPoints, Guid[] blueTeam, int blueTeamPoints, Guid roundWinner)
        {
            _redTeam = redTeam;
            _redTeamPoints = redTeamPoints;
            _blueTeam = blueTeam;
            _blueTeamPoints = blueTeamPoints;
            _roundWinner = roundWinner;
        }

        /// <summary>
        /// Each team arrives as an int count followed by that many Guids. The reads therefore take
        /// red team, red points, blue team, blue points and then the trick winner's Guid, in that
        /// order.
        /// </summary>
        internal HostRoundPointsMessage(BinaryReader reader)
            : this(ReadGuids(reader), reader.ReadInt32(), ReadGuids(reader), reader.ReadInt32(), ReadGuid(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostRoundPoints; }
        }

        public Guid[] RedTeam
        {
            get { return _redTeam; }
        }

        public int RedTeamPoints
        {
            get { return _redTeamPoints; }
        }

        public int BlueTeamPoints
        {
            get { return _blueTeamPoints; }
        }

        public Guid RoundWinner
        {
            get { return _roundWinner; }
        }

        /// <summary>
        /// Example: with two Guids per team, each team list takes 4 + 32 = 36 bytes, each points
        /// value 4 and the winner 16, making 97 bytes with the type byte. Both arrays must be
        /// non-null, because WriteGuids reads their Length.
        /// </summary>
        protected override void Write(BinaryWriter writer)
        {
            WriteGuids(writer, _redTeam);
            writer.Write(_redTeamPoints);
            WriteGuids(writer, _blueTeam);
            writer.Write(_blueTeamPoints);
            WriteGuid(writer, _roundWinner);
        }
    }

    /// <summary>
    /// The teams' totals after a hand.
    /// </summary>
    public class HostHandPointsMessage : Message
    {
        private Guid[] _redTeam;
        private int _redTeamScore;
        private Guid[] _blueTeam;
        private int _blueTeamScore;

        public HostHandPointsMessage(Guid[] redTeam, int redTeamScore, Guid[] blueTeam, int blueTeamScore)
        {
            _redTeam = redTeam;
            _redTeamScore = redTeamScore;
            _blueTeam = blueTeam;
            _blueTeamScore = blueTeamScore;
        }

        /// <summary>
        /// Same reading order as the trick points, with no winner Guid at the end.
        /// </summary>
        internal HostHandPointsMessage(BinaryReader reader)
            : this(ReadGuids(reader), reader.ReadInt32(), ReadGuids(reader), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostHandPoints; }
        }

        public Guid[] RedTeam
        {
            get { return _redTeam; }
        }

        public int RedTeamScore
        {
            get { return _redTeamScore; }
        }

        public int BlueTeamScore
        {
            get { return _blueTeamScore; }
        }

        /// <summary>
        /// With two Guids per team the message is 1 + 36 + 4 + 36 + 4 = 81 bytes.
        /// </summary>
        protected override void Write(BinaryWriter writer)
        {
            WriteGuids(writer, _redTeam);
            writer.Write(_redTeamScore);
            WriteGuids(writer, _blueTeam);
            writer.Write(_blueTeamScore);
        }
    }

    /// <summary>
    /// The end of the game and which team won.
    /// </summary>
    public class HostGameCompleteMessage : Message
    {
        private Guid[] _redTeam;
        private bool _redTeamWin;
        private Guid[] _blueTeam;
        private bool _blueTeamWin;

        public HostGameCompleteMessage(Guid[] redTeam, bool redTeamWin, Guid[] blueTeam, bool blueTeamWin)
        {
            _redTeam = redTeam;
            _redTeamWin = redTeamWin;
            _blueTeam = blueTeam;
            _blueTeamWin = blueTeamWin;
        }

        /// <summary>
        /// Each team list is read before its win flag, matching Write.
        /// </summary>
        internal HostGameCompleteMessage(BinaryReader reader)
            : this(ReadGuids(reader), reader.ReadBoolean(), ReadGuids(reader), reader.ReadBoolean())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.HostGameComplete; }
        }

        public Guid[] RedTeam
        {
            get { return _redTeam; }
        }

        public bool RedTeamWin
        {
            get { return _redTeamWin; }
        }

        public bool BlueTeamWin
        {
            get { return _blueTeamWin; }
        }

        /// <summary>
        /// The win flags are one byte each, so two-member teams give 1 + 36 + 1 + 36 + 1 = 75
        /// bytes. The two flags are sent independently, and nothing here requires exactly one of
        /// them to be true.
        /// </summary>
        protected override void Write(BinaryWriter writer)
        {
            WriteGuids(writer, _redTeam);
            writer.Write(_redTeamWin);
            WriteGuids(writer, _blueTeam);
            writer.Write(_blueTeamWin);
        }
    }
}
