/*
 * Messages for a player's own moves: a bid, a called suit, a played card, the cards buried, and a
 * request for a seat. They follow the same pattern as the host's messages. Fields are set in the
 * public constructor and written by Write after the type byte. An internal constructor, which
 * Message.ParseData calls, reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Prideza.Network.PlayerMessages
{
    /// <summary>
    /// A player's bid; -1 passes.
    /// </summary>
    public class PlayerBidMessage : Message
    {
        private Guid _id;
        private int _bid;

        public PlayerBidMessage(Guid id, int bid)
        {
            _id = id;
            _bid = bid;
        }

        /// <summary>
        /// Reads the Guid, then the bid as a signed int, so a pass of -1 arrives unchanged. Nothing
        /// here limits the value, so the receiver must judge whether a bid is allowed.
        /// </summary>
        internal PlayerBidMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.PlayerBid; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public int Bid
        {
            get { return _bid; }
        }

        protected override void Write(BinaryWriter writer)
        {
            // 16 Guid bytes and 4 bid bytes, 21 bytes with the type byte.
            WriteGuid(writer, _id);
            writer.Write(_bid);
        }
    }

    /// <summary>
    /// The trump suit the high bidder calls.
    /// </summary>
    public class PlayerSuitMessage : Message
    {
        private Guid _id;
        private int _suit;

        public PlayerSuitMessage(Guid id, int suit)
        {
            _id = id;
            _suit = suit;
        }

        /// <summary>
        /// Guid then suit, as Write sends them.
        /// </summary>
        internal PlayerSuitMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.PlayerSuit; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public int Suit
        {
            get { return _suit; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _id);
            writer.Write(_suit);
        }
    }

    /// <summary>
    /// The card a player plays.
    /// </summary>
    public class PlayerCardMessage : Message
    {
        private Guid _id;
        private int _card;

        public PlayerCardMessage(Guid id, int card)
        {
            _id = id;
            _card = card;
        }

        /// <summary>
        /// Guid then card, each read in the order Write puts them.
        /// </summary>
        internal PlayerCardMessage(BinaryReader reader)
            : this(ReadGuid(reader), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.PlayerCard; }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public int Card
        {
            get { return _card; }
        }

        protected override void Write(BinaryWriter writer)
        {
            WriteGuid(writer, _id);
            writer.Write(_card);
        }
    }

    /// <summary>
    /// The cards a player buries to get down to six.
    /// </summary>
    public class PlayerBuryMessage : Message
    {
        private Guid _player;
        /// <summary>
        /// Held as the caller's list. Buried returns it unchanged, so the count sent is whatever
        /// the list holds when Write runs.
        /// </summary>
        private List<int> _buried;

        public PlayerBuryMessage(Guid player, List<int> buried)
        {
            _player = player;
            _buried = buried;
        }

        /// <summary>
        /// The Guid is followed by an int count and that many card ints; a count of 0 reads back as
        /// an empty list.
        /// </summary>
        internal PlayerBuryMessage(BinaryReader reader)
            : this(ReadGuid(reader), ReadInts(reader))
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.PlayerBury; }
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
            // Example: burying two cards sends 16 + 4 + 8 bytes after the type byte, 29 bytes in
            // all.
            WriteInts(writer, _buried);
        }
    }

    /// <summary>
    /// Asks the match to seat a player of the given type.
    /// </summary>
    public class PlayerRegisterMessage : Message
    {
        private PlayerType _playerType;
        private int _requestedSeat;

        public PlayerRegisterMessage(PlayerType playerType, int requestedSeat)
        {
            _playerType = playerType;
            _requestedSeat = requestedSeat;
        }

        /// <summary>
        /// The player type travels as one byte and is cast straight back to PlayerType; the
        /// requested seat follows as a four-byte int.
        /// </summary>
        internal PlayerRegisterMessage(BinaryReader reader)
            : this((PlayerType)reader.ReadByte(), reader.ReadInt32())
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.PlayerRegister; }
        }

        public PlayerType PlayerType
        {
            get { return _playerType; }
        }

        public int RequestedSeat
        {
            get { return _requestedSeat; }
        }

        protected override void Write(BinaryWriter writer)
        {
            // The byte cast keeps the value, because PlayerType is declared with byte as its
            // underlying type. The message is 1 + 1 + 4 = 6 bytes in all.
            writer.Write((byte)_playerType);
            writer.Write(_requestedSeat);
        }
    }
}
