using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using Prideza.Network;
namespace Prideza.Engine.Player
{
    /// <summary>
    /// Stands in for a networked opponent: every seat property lives on an AIPlayer backup, so the
    /// computer player already holds the seat's state if it has to take over.
    /// </summary>
    public class RemotePlayer : IPlayer
    {
        AIPlayer _backup;
        bool _aiActive;
        Profile _playerProfile;

        /// <summary>
        /// Setting this to true also renames the backup, so set it only when the remote person has
        /// gone.
        /// </summary>
        public bool AIActive
        {
            get { return _aiActive; }
            set
            {
                _aiActive = value;
                if (_aiActive)
                    _backup.ChangeName();
            }
        }


        public Guid Id
        {
            get { return _backup.Id; }
            set { _backup.Id = value; }
        }
        public IPlayer Left
        {
            get { return _backup.Left; }
            set { _backup.Left = value; }
        }
        public List<int> Hand
        {
            get { return _backup.Hand; }
            set { _backup.Hand = value; }
        }
        public List<int> CurrentPlay
        {
            get { return _backup.CurrentPlay; }
            set { _backup.CurrentPlay = value; }
        }
        public int Team
        {
            get { return _backup.Team; }
            set { _backup.Team = value; }
        }
        public string Name
        {
            get { return _backup.Name; }
            set { _backup.Name = value; }
        }
        public int Suit
        {
            get { return _backup.Suit; }
            set { _backup.Suit = value; }
        }

        /// <summary>
        /// Forwards to the remote gamer while they are still in the session and keeps the backup
        /// informed; once they are gone, the message reaches the backup only if AIActive is set,
        /// otherwise it is dropped.
        /// </summary>
        public void SendMessage(Message outgoingMessage)
        {
            NetworkGamer targetGamer = null;
            if (_playerProfile != null && _playerProfile.NetworkProfile is NetworkGamer)
                targetGamer = _playerProfile.NetworkProfile as NetworkGamer;
            else
            {
                // Without a NetworkGamer reference (or, for a player made from a name, without a
                // profile), the gamer is found by matching the seat's name with a gamertag among
                // the session's remote gamers; if none matches, the message goes the fallback
                // route.
                foreach (var theirGamer in SessionManager.Session.RemoteGamers)
                {
                    if (theirGamer.Gamertag == Name)
                    {
                        targetGamer = theirGamer;
                        break;
                    }
                }
            }
            if (targetGamer != null && !targetGamer.HasLeftSession)
            {
                SessionManager.NotifyPlayer(outgoingMessage, targetGamer);
                _backup.InformMessage(outgoingMessage);
            }
            else
            {
                if (_aiActive)
                    _backup.SendMessage(outgoingMessage);
            }
        }

        /// <summary>
        /// Intentionally empty; the remote side is fed only through SendMessage.
        /// </summary>
        public void ReceiveMessage(Message incomingMessage)
        {
            //dont
        }

        /// <summary>
        /// Does nothing until AIActive is set, because the remote person takes their own turns.
        /// </summary>
        public void ProcessNextMessage()
        {
            if (_aiActive)
                _backup.ProcessNextMessage();
        }

        /// <summary>
        /// used for people who requested us to join
        /// </summary>
        /// <param name="profile"></param>
        public RemotePlayer(Profile profile, IMatch match)
        {
            // The backup exists from construction so the property setters below have somewhere to
            // store values.
            _backup = new AIPlayer(match);
            _aiActive = false;
            Id = Guid.NewGuid();
            _playerProfile = profile;
            Name = _playerProfile.ScreenName;
        }

        /// <summary>
        /// used for accepting join requests (have a name, no profile)
        /// </summary>
        /// <param name="name"></param>
        public RemotePlayer(String name, Guid id, IMatch match)
        {
            _backup = new AIPlayer(match);
            _aiActive = false;
            Id = id;
            Name = name;
        }
    }
}
