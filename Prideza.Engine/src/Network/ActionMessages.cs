using System.IO;

namespace Prideza.Network.ActionMessages
{
    /// <summary>
    /// Tells a player that the game has been abandoned, e.g. when the host is lost.
    /// </summary>
    public class HostAbandonedMessage : Message
    {
        public override MessageType MessageType
        {
            get { return MessageType.GameAbandon; }
        }

        protected override void Write(BinaryWriter writer)
        {
        }
    }
}
