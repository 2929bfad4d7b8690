/*
 * Keeps a client-side copy of a four-seat card match whose rules run on the session host. Seats
 * are built from the session's gamers, then filled or renamed by host register messages, and each
 * seat is linked to the next through Left so the seats form a ring. After AttachUIEvents
 * subscribes it, DataReceived parses each host packet, updates hands, dealer, trump and team
 * points here, then passes the same message to the local player. Outgoing messages go straight to
 * the host, and DetachUIEvents undoes each subscription that AttachUIEvents makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prideza.Engine.Player;
using Prideza.Events;
using Prideza.Network;
using Prideza.Network.ActionMessages;
using Prideza.Network.HostMessages;
using Microsoft.Xna.Framework.Net;

namespace Prideza.Engine.Match
{
    public class RemoteMatch : IMatch
    {
        private Guid _dealer = Guid.Empty;
        /// <summary>
        /// Indexed by seat, 0 to 3; a slot stays null until a gamer or a register message fills it.
        /// </summary>
        private IPlayer[] _player = new IPlayer[4];
        private int _trump;
        private int[] _deck;
        /// <summary>
        /// Both point arrays are indexed by team number (seat % 2), not by red or blue; the red and
        /// blue figures from the host are mapped onto them through seat 0.
        /// </summary>
        private int[] _currentPoints;
        private int[] _totalPoints;

        /// <summary>
        /// Suit number from the last HostSuit message, or 0 before any arrives.
        /// </summary>
        public int Trump {
            get { return _trump; }
        }

        public RemoteMatch(NetworkSession session)
        {
            _currentPoints = new int[2];
            _totalPoints = new int[2];
            foreach (var g in session.AllGamers) {
                // Seat comes from the gamer Tag, an int of 0 to 3; a gamer for whom the lobby had
                // no seat free has none and takes no part. Adding 3 mod 4 is the previous seat
                // without a negative result, e.g. seat 0 gives right = 3.
                if (g.Tag == null) continue;
                int i = (int)g.Tag,
                    left = (i + 1) % 4,
                    right = (i + 3) % 4;
                if (g.IsLocal) _player[i] = new LocalPlayer(this, new Profile(g));
                else _player[i] = new RemotePlayer(new Profile(g), this);
                // The next seat may still be empty when this gamer is placed, so Left can be null
                // for now; the following statement links back from the previous seat, which closes
                // the ring once all four seats are filled, in any order.
                _player[i].Left = _player[left];
                if (_player[right] != null) _player[right].Left = _player[i];
            }
        }

        public void SendMessage(Message outgoingMessage)
        {
            // Nothing is applied locally here; state changes only arrive through DataReceived.
            SessionManager.NotifyHost(outgoingMessage);
        }

        public void ReceiveMessage(Message incomingMessage)
        {}

        public void ProcessNextMessage()
        {}

        public void ProcessPlayers()
        {
            // Calls ProcessNextMessage on each seated player in seat order, skipping empty seats.
            foreach (var p in _player) {
                if(p != null) p.ProcessNextMessage();
            }
        }

        public void AttachUIEvents(IPlayResponder responder)
        {
            // Only the first seat, in seat order, whose type is exactly LocalPlayer is wired,
            // because GetType does not match subclasses and Take(1) stops after one.
            foreach (var p in (from p in _player where (p != null && p.GetType() == typeof(LocalPlayer)) select p).Take(1))
            {
                LocalPlayer lp = (LocalPlayer)p;
                lp.UIEvent += responder.UIEvent;
                responder.GetPlayerName += lp.GetPlayerName;
                responder.BidPlaced += lp.SendBid;
                responder.SuitPlaced += lp.SendSuit;
                responder.CardSelected += lp.SendCard;
                responder.BuryCardsSelected += lp.SendBury;
            }
            // These two subscriptions are made even when no local player is seated, so host data
            // is still tracked.
            SessionManager.DataReceived += DataReceived;
            SessionManager.Session.SessionEnded += SessionEnded;
        }

        public void DetachUIEvents(IPlayResponder responder)
        {
            foreach (var p in (from p in _player where (p != null && p.GetType() == typeof(LocalPlayer)) select p).Take(1)) {
                LocalPlayer lp = (LocalPlayer)p;
                lp.UIEvent -= responder.UIEvent;
                responder.GetPlayerName -= lp.GetPlayerName;
                responder.BidPlaced -= lp.SendBid;
                responder.SuitPlaced -= lp.SendSuit;
                responder.CardSelected -= lp.SendCard;
                responder.BuryCardsSelected -= lp.SendBury;
            }
            // Each removal mirrors an addition in AttachUIEvents; any handler left attached would
            // keep feeding host data into this match.
            SessionManager.DataReceived -= DataReceived;
            SessionManager.Session.SessionEnded -= SessionEnded;
        }

        public Guid[] GetBidOrder()
        {
            // The walk starts at the dealer and follows Left, so the dealer comes last: with the
            // dealer in seat 0 and all seats linked, the order is seats 1, 2, 3, 0.
            var dealPlayer = _player.FirstOrDefault(p => p.Id == _dealer);
            var dp = dealPlayer;
            var order = new List<Guid>();
            // With no dealer found the order is empty, and the loop ends only when Left leads back
            // to the dealer.
            if (dealPlayer != null)
                do {
                    dp = dp.Left;
                    order.Add(dp.Id);
                } while (dealPlayer != dp);
            return order.ToArray();
        }

        public Dictionary<Guid, string> GetPlayerNames()
        {
            var d = new Dictionary<Guid,string>();
            foreach (var p in _player) {
               // Add throws if two seats carry the same id.
               if(p != null) d.Add(p.Id, p.Name);
            }
            return d;
        }

        public bool AceDeuce(Guid targetId)
        {
            var target = _player.FirstOrDefault(p => (p.Id == targetId));
            if (target != null) {
                // Cards are numbered in blocks of 13 per suit; this checks whether the hand holds
                // both the first and the last card of any one block, for example 26 and 38.
                if((target.Hand.Contains(0) && target.Hand.Contains(12)) ||
                    (target.Hand.Contains(13) && target.Hand.Contains(25)) ||
                    (target.Hand.Contains(26) && target.Hand.Contains(38)) ||
                    (target.Hand.Contains(39) && target.Hand.Contains(51)))
                    return true;
            }
            return false;
        }

        public bool SuitAceDeuce(Guid targetId, int suit)
        {
            var target = _player.FirstOrDefault(p => p.Id == targetId);
            // For suit 1 this checks cards 13 and 25.
            if (target != null && target.Hand.Contains(suit * 13) && target.Hand.Contains(12 + (suit * 13)))
                return true;
            return false;
        }

        public void DataReceived(object sender, SessionDataReceivedEventArgs e)
        {
            var message = Message.ParseData(e.RawData);
            // Message types not listed change no state here but still reach the local player
            // below.
            switch (message.MessageType) {
                case MessageType.HostCullHand:
                    CullPlayer((HostCullHandMessage)message);
                    break;

                case MessageType.HostDealCards:
                    DistributeCards((HostDealMessage)message);
                    break;

                case MessageType.Deck:
                    SetBidOrder((HostDeckMessage)message);
                    break;

                case MessageType.HostHandPoints:
                    NoteHandPoints((HostHandPointsMessage)message);
                    break;

                case MessageType.HostPlayCard:
                    NotePlay((HostPlayCardMessage)message);
                    break;

                case MessageType.PlayerNameChange:
                    PlayerNameChange((HostPlayerNameChange)message);
                    break;

                case MessageType.HostPlayerOut:
                    PlayerOut((HostPlayerOutMessage)message);
                    break;

                case MessageType.HostRegisterMessage:
                    RegisterPlayer((HostRegisterMessage)message);
                    break;

                case MessageType.HostRoundPoints:
                    NoteRoundPoints((HostRoundPointsMessage)message);
                    break;

                case MessageType.HostSuit:
                    _trump = ((HostSuitMessage)message).Suit;
                    break;
            }

            // The match updates its own state before forwarding, so the local player gets the
            // message only after the change is applied.
            var localPlayer = _player.FirstOrDefault(p => p != null && p.GetType() == typeof(LocalPlayer));
            if(localPlayer != null) localPlayer.ReceiveMessage(message);            
        }

        protected void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // Session loss is turned into a HostAbandonedMessage so the local player handles it on
            // the same path as host packets.
            var abandonMessage = new HostAbandonedMessage();
            var localPlayer = _player.FirstOrDefault(p => p != null && p.GetType() == typeof(LocalPlayer));
            if (localPlayer != null) localPlayer.ReceiveMessage(abandonMessage);          
        }

        protected void RegisterPlayer(HostRegisterMessage register)
        {
            // Seats outside 0 to 3 are ignored.
            if (register.Seat < 0 || register.Seat >= _player.Length)
                return;
            // A seat already made from a gamer keeps its object and only takes the new name; the
            // id is overwritten either way.
            if (_player[register.Seat] == null)
                _player[register.Seat] = new RemotePlayer(register.Name, register.Id, this);
            else _player[register.Seat].Name = register.Name;
            _player[register.Seat].Id = register.Id;
            // Seats 0 and 2 form team 0 and seats 1 and 3 form team 1, so partners sit opposite.
            _player[register.Seat].Team = (register.Seat % 2);
            // Same ring linking as the constructor: for seat 2, Left becomes seat 3, and seat 1,
            // if filled, now points Left at seat 2.
            int left = (register.Seat + 1) % 4,
                right = (register.Seat + 3) % 4;
            _player[register.Seat].Left = _player[left];
            if(_player[right] != null) _player[right].Left = _player[register.Seat];
        }

        protected void SetBidOrder(HostDeckMessage deckMessage)
        {
            // The deck message also names the dealer, whom GetBidOrder starts from.
            _dealer = deckMessage.Id;
            _deck = deckMessage.Deck;
        }

        protected void DistributeCards(HostDealMessage dealMessage)
        {
            foreach (var p in _player) {
                // Dealt cards are appended, so several deal messages to one player add up until a
                // cull replaces the hand.
                if(p.Id == dealMessage.DealtTo) p.Hand.AddRange(dealMessage.CardsDealt);
            }
        }

        protected void NotePlay(HostPlayCardMessage playMessage)
        {
            foreach (var p in _player) {
                if (p.Id == playMessage.Player) {
                    // List.Remove drops the first matching card and does nothing if the card is
                    // absent; the card still becomes that seat's current play, and only the first
                    // seat with the id is updated.
                    p.Hand.Remove(playMessage.CardPlayed);
                    p.CurrentPlay = new List<int>() { playMessage.CardPlayed };
                    return;
                }
            }               
        }

        protected void NoteRoundPoints(HostRoundPointsMessage roundPoints)
        {
            // Clear out play
            foreach (var p in _player)
                p.CurrentPlay = null;

            // Save off points for this hand.
            if (roundPoints.RedTeam.Contains(_player[0].Id)) {
                // If seat 0 is on red and its team is 0, red points go to index 0 and blue points
                // to the team of seat 0's Left neighbour, which is 1 after registration.
                _currentPoints[_player[0].Team] = roundPoints.RedTeamPoints;
                _currentPoints[_player[0].Left.Team] = roundPoints.BlueTeamPoints;
            }
            else {
                _currentPoints[_player[0].Team] = roundPoints.BlueTeamPoints;
                _currentPoints[_player[0].Left.Team] = roundPoints.RedTeamPoints;
            }
        }

        protected void NoteHandPoints(HostHandPointsMessage handPoints)
        {
            // Clear out previous points
            _currentPoints[0] = _currentPoints[1] = 0;

            // Save off the total points received this round.
            if (handPoints.RedTeam.Contains(_player[0].Id)) {
                // Totals use the same red and blue mapping through seat 0 as NoteRoundPoints.
                _totalPoints[_player[0].Team] = handPoints.RedTeamScore;
                _totalPoints[_player[0].Left.Team] = handPoints.BlueTeamScore;
            }
            else {
                _totalPoints[_player[0].Team] = handPoints.BlueTeamScore;
                _totalPoints[_player[0].Left.Team] = handPoints.RedTeamScore;
            }
        }

        protected void CullPlayer(HostCullHandMessage cullMessage)
        {
            foreach(var p in _player)
            {
                if(p.Id == cullMessage.CulledId) {
                    // The host's culled hand replaces the stored list outright rather than merging
                    // into it. The seat gets its own copy: the message still goes to the local
                    // player, and later deals grow the seat's list.
                    p.Hand = new List<int>(cullMessage.CulledHand);
                    p.Hand.Sort();
                    return;
                }
            }
        }

        protected void PlayerOut(HostPlayerOutMessage outMessage)
        {
            foreach (var p in _player) {
                // Empties the hand of every seat with this id, whereas NotePlay stops at the first
                // match.
                if (p.Id == outMessage.Player) p.Hand.Clear();
            }
        }

        protected void PlayerNameChange(HostPlayerNameChange changeMessage)
        {
            foreach (var p in _player) {
                // Renames every seat carrying this id, so GetPlayerNames returns the new name
                // afterwards.
                if (p.Id == changeMessage.Id) p.Name = changeMessage.Name;
            }
        }
    }
}
