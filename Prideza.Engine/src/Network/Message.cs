/*
 * Defines the wire format shared by every message: a leading type byte from MessageType, then the
 * fields written by each subclass's Write. PrepareForTransport produces the bytes to send.
 * ParseData reads the type byte and hands the rest of the stream to the matching subclass's
 * reading constructor. The protected helpers read and write Guids as 16 raw bytes and lists as an
 * int count followed by their elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Prideza.Network.ActionMessages;
using Prideza.Network.HostMessages;
using Prideza.Network.PlayerMessages;

namespace Prideza.Network
{
    /// <summary>
    /// One member per message class; the member is the first byte of a message on the wire.
    /// </summary>
    public enum MessageType : byte
    {
        /// <summary>
        /// Members take values from 0 in declaration order (PlayerBid is 0, GameAbandon 5,
        /// PlayerNameChange 22), and those numbers are what travel. Inserting or reordering members
        /// changes the byte for existing types, so sender and receiver must share the same order.
        /// </summary>
        PlayerBid, PlayerBury, PlayerCard, PlayerRegister, PlayerSuit,
        GameAbandon, HostBury, HostBuryRequest, HostBidRequest, HostCullHand, HostDealCards,
        HostGameComplete, HostHandPoints, HostHighBid, HostPlayCard, HostPlayerOut, HostPlayRequest,
        HostRoundPoints, HostSuit, HostSuitRequest, HostRegisterMessage, Deck, PlayerNameChange
    }

    /// <summary>
    /// Who takes a seat that is registered with the match.
    /// </summary>
    public enum PlayerType : byte
    {
        /// <summary>
        /// Local is 0, Remote 1, AI 2 and Unknown 3. PlayerRegisterMessage sends this as one byte,
        /// and casting an out-of-range byte back gives an undefined enum value rather than an
        /// error.
        /// </summary>
        Local, Remote, AI, Unknown
    }

    /// <summary>
    /// A message between the match and its players, which travels as bytes between machines.
    /// </summary>
    public abstract class Message
    {
        public abstract MessageType MessageType { get; }

        /// <summary>
        /// Writes the fields after the type, in the order the reading constructor reads them.
        /// </summary>
        protected abstract void Write(BinaryWriter writer);

        public byte[] PrepareForTransport()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // The type byte goes first so that ParseData can choose the class before reading
                // any field.
                writer.Write((byte)MessageType);
                Write(writer);
                // Flush makes sure everything the writer holds has reached the stream before
                // ToArray copies its bytes.
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static Message ParseData(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                // An empty array makes ReadByte throw EndOfStreamException.
                MessageType messageType = (MessageType)reader.ReadByte();
                switch (messageType)
                {
                    case MessageType.PlayerBid: return new PlayerBidMessage(reader);
                    case MessageType.PlayerBury: return new PlayerBuryMessage(reader);
                    case MessageType.PlayerCard: return new PlayerCardMessage(reader);
                    case MessageType.PlayerRegister: return new PlayerRegisterMessage(reader);
                    case MessageType.PlayerSuit: return new PlayerSuitMessage(reader);
                    // HostAbandonedMessage has no fields, so no reader is passed and nothing more
                    // is read.
                    case MessageType.GameAbandon: return new HostAbandonedMessage();
                    case MessageType.HostBury: return new HostBuryMessage(reader);
                    case MessageType.HostBuryRequest: return new HostBuryRequestMessage(reader);
                    case MessageType.HostBidRequest: return new HostBidRequestMessage(reader);
                    case MessageType.HostCullHand: return new HostCullHandMessage(reader);
                    case MessageType.HostDealCards: return new HostDealMessage(reader);
                    case MessageType.HostGameComplete: return new HostGameCompleteMessage(reader);
                    case MessageType.HostHandPoints: return new HostHandPointsMessage(reader);
                    case MessageType.HostHighBid: return new HostHighBidMessage(reader);
                    case MessageType.HostPlayCard: return new HostPlayCardMessage(reader);
                    case MessageType.HostPlayerOut: return new HostPlayerOutMessage(reader);
                    case MessageType.HostPlayRequest: return new HostPlayRequestMessage(reader);
                    case MessageType.HostRoundPoints: return new HostRoundPointsMessage(reader);
                    case MessageType.HostSuit: return new HostSuitMessage(reader);
                    case MessageType.HostSuitRequest: return new HostSuitRequestMessage(reader);
                    case MessageType.HostRegisterMessage: return new HostRegisterMessage(reader);
                    case MessageType.Deck: return new HostDeckMessage(reader);
                    case MessageType.PlayerNameChange: return new HostPlayerNameChange(reader);
                    // Bytes left after a message's last field are ignored. A payload that ends
                    // early surfaces as an exception from the reading constructor.
                    default: throw new InvalidDataException("Unknown message type " + messageType);
                }
            }
        }

        protected static Guid ReadGuid(BinaryReader reader)
        {
            // ReadBytes returns fewer than 16 bytes at the end of the stream, and the Guid
            // constructor then throws, because it needs exactly 16.
            return new Guid(reader.ReadBytes(16));
        }

        protected static void WriteGuid(BinaryWriter writer, Guid value)
        {
            // ToByteArray and the byte-array Guid constructor use the same byte order, so a value
            // round-trips exactly.
            writer.Write(value.ToByteArray());
        }

        protected static Guid[] ReadGuids(BinaryReader reader)
        {
            // The count is read first and sizes the array before any Guid is read. A negative
            // count makes the allocation throw OverflowException.
            Guid[] values = new Guid[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ReadGuid(reader);
            }
            return values;
        }

        protected static void WriteGuids(BinaryWriter writer, Guid[] values)
        {
            writer.Write(values.Length);
            foreach (Guid value in values)
            {
                WriteGuid(writer, value);
            }
        }

        protected static List<int> ReadInts(BinaryReader reader)
        {
            List<int> values = new List<int>();
            // A count of 0 or less leaves the list empty instead of throwing.
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                values.Add(reader.ReadInt32());
            }
            return values;
        }

        /// <summary>
        /// Takes IList&lt;int&gt;, so both the int[] deck and the List&lt;int&gt; hands can use it.
        /// </summary>
        protected static void WriteInts(BinaryWriter writer, IList<int> values)
        {
            writer.Write(values.Count);
            foreach (int value in values)
            {
                writer.Write(value);
            }
        }
    }
}
