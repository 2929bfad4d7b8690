using System;
using System.Collections.Generic;
using Prideza.Network;
namespace Prideza.Engine
{
    /// <summary>
    /// One of four players involved in a match, hooking into the match and
    /// responding to events. In a network game, these players would assume that
    /// the remote profile is at The Left.
    /// </summary>
    public interface IPlayer
    {
        /// <summary>
        /// Id can be used to give a unique id to a particular player. Think about
        /// signed in profile, for example.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Left is a pointer to the player sitting to our left, so we can send
        /// messages along
        /// </summary>
        IPlayer Left { get; set; }

        /// <summary>
        /// The player's hand of cards
        /// </summary>
        List<int> Hand { get; set; }

        /// <summary>
        /// The current play of cards
        /// </summary>
        List<int> CurrentPlay { get; set; }

        /// <summary>
        /// Their current team
        /// </summary>
        int Team { get; set; }

        /// <summary>
        /// Set the name for the player
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The suit this player is associated with; its use is not defined here.
        /// </summary>
        int Suit { get; set; }

        /// <summary>
        /// Send a Message object to the player, they probably received it from someone else
        /// </summary>
        /// <param name="outgoingMessage"></param>
        void SendMessage(Message outgoingMessage);

        /// <summary>
        /// Add a Message to a queue, that we will use to try to send to who we need in ProcessNextMessage()
        /// </summary>
        /// <param name="incomingMessage"></param>
        void ReceiveMessage(Message incomingMessage);

        /// <summary>
        /// Sift through the local messages sent this way and try to send them if you can.
        /// messages that can be sent are removed, the rest stay in the queue for the next
        /// method call
        /// </summary>
        void ProcessNextMessage();
    }
}
