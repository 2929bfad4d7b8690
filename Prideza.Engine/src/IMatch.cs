using System;
using System.Collections.Generic;
using Prideza.Engine.Player;
using Prideza.Events;
using Prideza.Network;
using Microsoft.Xna.Framework.Net;
namespace Prideza.Engine
{
    /// <summary>
    /// A match is four interconnected players that can exchange messages and will autonomously determine the winner of a hand of Prideza
    /// </summary>
    public interface IMatch
    {
        /// <summary>
        /// The suit currently named as trump for the hand.
        /// </summary>
        int Trump { get; }
        void SendMessage(Message outgoingMessage);
        void ReceiveMessage(Message incomingMessage);
        void ProcessNextMessage();
        void ProcessPlayers();
        void AttachUIEvents(IPlayResponder responder);
        void DetachUIEvents(IPlayResponder responder);
        /// <summary>
        /// Seat ids in the order players bid.
        /// </summary>
        Guid[] GetBidOrder();
        Dictionary<Guid, string> GetPlayerNames();
        bool AceDeuce(Guid targetId);
        bool SuitAceDeuce(Guid targetId, int suit);
    }
}
