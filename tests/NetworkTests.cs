/*
 * Checks the network layer: a round trip of each message type through PrepareForTransport and
 * ParseData, compared field by field; a guest's RemoteMatch fed scripted host messages over a
 * system-link session; a hosting LocalMatch whose guest leaves mid-bid; and the lobby's seating of
 * a joining guest. TableSpy stands in for a seat's UI, recording what the match shows it and
 * raising a bury choice on demand. The session tests drive everything through GameHarness, whose
 * Until repeats a step action until a condition holds or its limit passes. Receive reads and
 * parses one packet for a session's first local gamer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Prideza.Engine;
using Prideza.Engine.Match;
using Prideza.Engine.Player;
using Prideza.Events;
using Prideza.Network;
using Prideza.Network.ActionMessages;
using Prideza.Network.HostMessages;
using Prideza.Network.PlayerMessages;
using Prideza.UI;
using Xunit;

namespace Prideza.Tests
{
    /// <summary>
    /// Stands at a seat's table: records what the match shows it and answers with the events.
    /// </summary>
    public class TableSpy : IPlayResponder
    {
        /// <summary>
        /// Every write and the lookup in Last lock on this list itself, so the match can add to it
        /// while a test reads it.
        /// </summary>
        public readonly List<EventArgs> Shown = new List<EventArgs>();

        public void UIEvent(object sender, EventArgs e)
        {
            lock (Shown)
            {
                Shown.Add(e);
            }
        }

        /// <summary>
        /// Returns the most recent shown event of type T, or null if none has been shown yet, which
        /// is what the tests' Until conditions poll for.
        /// </summary>
        public T Last<T>() where T : EventArgs
        {
            lock (Shown)
            {
                return Shown.OfType<T>().LastOrDefault();
            }
        }

        public GetPlayerNameDelegate GetPlayerName { get; set; }
        public event EventHandler<BidSelectedEventArgs> BidPlaced;
        public event EventHandler<SuitSelectedEventArgs> SuitPlaced;
        public event EventHandler<CardSelectedEventArgs> CardSelected;
        public event EventHandler<BuryCardsSelectedEventArgs> BuryCardsSelected;

        /// <summary>
        /// Raises BuryCardsSelected as if the player had chosen these cards; with no handler
        /// attached the event is null and invoking it throws, so call it only after AttachUIEvents.
        /// </summary>
        public void Bury(params int[] cards)
        {
            BuryCardsSelected(this, new BuryCardsSelectedEventArgs(cards.ToList()));
        }
    }

    public class NetworkTests
    {
        /// <summary>
        /// Yields one sample of each message kind with distinctive values; the test below checks by
        /// count that every MessageType is covered.
        /// </summary>
        private static IEnumerable<Message> EveryMessage()
        {
            // Four separate ids make a swapped or dropped player field show up as a mismatch.
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), d = Guid.NewGuid();
            yield return new PlayerBidMessage(a, -1);
            yield return new PlayerSuitMessage(a, 3);
            yield return new PlayerCardMessage(a, 51);
            yield return new PlayerBuryMessage(a, new List<int> { 4, 17 });
            yield return new PlayerRegisterMessage(PlayerType.AI, 2);
            // The accented character checks that strings survive encoding beyond plain ASCII.
            yield return new HostRegisterMessage(7, a, 3, "Name é");
            yield return new HostPlayerNameChange(b, "Robin");
            // A reversed deck catches a parse that keeps the cards but loses their order, because
            // Assert.Equal compares sequences in order.
            yield return new HostDeckMessage(a, Enumerable.Range(0, 52).Reverse().ToArray());
            yield return new HostDealMessage(b, new List<int> { 1, 2, 3 });
            yield return new HostBidRequestMessage(a, 14, true);
            yield return new HostHighBidMessage(b, 9);
            yield return new HostSuitRequestMessage(c);
            yield return new HostSuitMessage(2, 13, d);
            yield return new HostCullHandMessage(a, true, new List<int> { 26, 29 });
            yield return new HostBuryRequestMessage(b);
            yield return new HostBuryMessage(b, new List<int> { 8 });
            yield return new HostPlayRequestMessage(c, true);
            yield return new HostPlayCardMessage(d, 29);
            yield return new HostPlayerOutMessage(a);
            yield return new HostRoundPointsMessage(new[] { a, c }, 6, new[] { b, d }, -1, c);
            yield return new HostHandPointsMessage(new[] { a, c }, -28, new[] { b, d }, 56);
            yield return new HostGameCompleteMessage(new[] { a, c }, false, new[] { b, d }, true);
            yield return new HostAbandonedMessage();
        }

        [Fact]
        public void EveryMessageSurvivesTransportWithAllItsFields()
        {
            List<Message> messages = EveryMessage().ToList();
            // If a MessageType value is added without a sample here, the distinct count falls
            // short of the enum's length and the test fails.
            Assert.Equal(Enum.GetValues(typeof(MessageType)).Length, messages.Select(m => m.MessageType).Distinct().Count());
            foreach (Message message in messages)
            {
                Message parsed = Message.ParseData(message.PrepareForTransport());
                Assert.IsType(message.GetType(), parsed);
                // Reflects the concrete type's non-public instance fields, so every stored value
                // is compared without the test naming each one.
                foreach (FieldInfo field in message.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    object sent = field.GetValue(message), received = field.GetValue(parsed);
                    // Lists and arrays are rebuilt as new instances, so they are compared element
                    // by element; strings are IEnumerable of char but are compared whole.
                    if (sent is IEnumerable && !(sent is string))
                        Assert.Equal(((IEnumerable)sent).Cast<object>(), ((IEnumerable)received).Cast<object>());
                    else
                        Assert.Equal(sent, received);
                }
            }
        }

        /// <summary>
        /// Update lets pending packets arrive; the 4096-byte buffer is trimmed to the length
        /// ReceiveData reports before parsing.
        /// </summary>
        private static Message Receive(NetworkSession session)
        {
            session.Update();
            NetworkGamer sender;
            byte[] data = new byte[4096];
            int length = session.LocalGamers[0].ReceiveData(data, out sender);
            return Message.ParseData(data.Take(length).ToArray());
        }

        [Fact]
        public void AGuestsRemoteMatchMirrorsTheHostAndAnswersIt()
        {
            using (GameHarness h = new GameHarness())
            {
                SignedInGamer.SignIn(PlayerIndex.One);
                NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2, 0);
                SessionManager.StartGuest(h.Game, NetworkSessionType.SystemLink);
                // The host must update before the joined guest appears in RemoteGamers.
                host.Update();
                NetworkGamer guest = host.RemoteGamers[0];
                foreach (NetworkGamer gamer in SessionManager.Session.AllGamers)
                {
                    // Tags act as seats here: the guest's own gamer gets 1 and the host 0,
                    // matching the registration below that gives seat 1 the guest's gamer id.
                    gamer.Tag = gamer.IsLocal ? 1 : 0;
                }
                RemoteMatch match = new RemoteMatch(SessionManager.Session);
                TableSpy table = new TableSpy();
                match.AttachUIEvents(table);

                Guid[] ids = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
                List<Message> sent = new List<Message>();
                for (int seat = 0; seat < 4; seat++)
                {
                    // Only seat 1 carries the guest's gamer id, which makes it the seat the local
                    // table plays for; the later checks on index 1 and PlayerPosition.Self rest on
                    // this.
                    sent.Add(new HostRegisterMessage(seat == 1 ? guest.Id : (byte)0, ids[seat], seat, "Seat" + seat));
                }
                sent.Add(new HostDeckMessage(ids[3], Enumerable.Range(0, 52).ToArray()));
                // Nine cards dealt; the cull below keeps 12, 0 and 5, four more arrive, and card 5
                // is played.
                sent.Add(new HostDealMessage(ids[1], new List<int> { 0, 12, 5, 20, 30, 40, 41, 42, 43 }));
                sent.Add(new HostSuitMessage(0, 8, ids[1]));
                sent.Add(new HostCullHandMessage(ids[1], false, new List<int> { 12, 0, 5 }));
                sent.Add(new HostDealMessage(ids[1], new List<int> { 1, 2, 3, 4 }));
                sent.Add(new HostPlayCardMessage(ids[1], 5));
                sent.Add(new HostPlayerNameChange(ids[2], "Robin"));
                sent.Add(new HostBuryRequestMessage(ids[1]));
                foreach (Message message in sent)
                {
                    host.LocalGamers[0].SendData(message.PrepareForTransport(), SendDataOptions.Reliable, guest);
                }
                // Pumps ProcessPlayers until the bury request, the last scripted message, reaches
                // the table, so every earlier message has been applied.
                h.Until(() => table.Last<BuryRequestEventArgs>() != null, 10, match.ProcessPlayers);

                // Bid order follows the registration order of seats 0 to 3.
                Assert.Equal(ids, match.GetBidOrder());
                Assert.Equal("Robin", match.GetPlayerNames()[ids[2]]);
                Assert.Equal(0, match.Trump);
                Assert.True(match.SuitAceDeuce(ids[1], 0));
                // Reads the match's private seat array; index 1 is the guest's seat.
                IPlayer local = ((IPlayer[])GameHarness.Get(match, "_player"))[1];
                // Traced: cull leaves 0, 12, 5 in dealt order; adding 1 to 4 gives 0, 12, 5, 1, 2,
                // 3, 4; playing 5 leaves 0, 12, 1, 2, 3, 4.
                Assert.Equal(new[] { 0, 12, 1, 2, 3, 4 }, local.Hand);
                Assert.Equal(new[] { 12, 0, 5 }, table.Last<CardsCulledEventArgs>().CulledHand);
                // The card seat 1 played is reported to its own table as Self.
                Assert.Equal(PlayerPosition.Self, table.Last<CardPlayedEventArgs>().Player);

                // The spy's bury choice should go back to the host as a PlayerBuryMessage naming
                // seat 1.
                table.Bury(0);
                PlayerBuryMessage bury = (PlayerBuryMessage)Receive(host);
                Assert.Equal(ids[1], bury.Player);
                Assert.Equal(new[] { 0 }, bury.Buried);

                // Disposing the host ends the session, which the guest's match should report as
                // GameAbandoned.
                host.Dispose();
                h.Until(() => table.Last<GameAbandoned>() != null, 10, match.ProcessPlayers);
                match.DetachUIEvents(table);
            }
        }

        [Fact]
        public void AnAITakesOverTheSeatOfARemotePlayerWhoLeaves()
        {
            using (GameHarness h = new GameHarness())
            {
                SignedInGamer.SignIn(PlayerIndex.One);
                // Here the game under test hosts and a second session joins as the guest.
                SessionManager.StartHost(h.Game, NetworkSessionType.SystemLink, 2, 0);
                NetworkSession guest = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1)[0]);
                // One frame lets the host session register the joined guest.
                h.Frames(1);

                // A seat made from a name and id, as a guest's match makes it, reaches the gamer
                // of that name.
                RemotePlayer named = new RemotePlayer(SessionManager.Session.RemoteGamers[0].Gamertag, Guid.NewGuid(), new LocalMatch((Profile)null));
                named.SendMessage(new HostBidRequestMessage(named.Id, 7, true));
                Assert.Equal(named.Id, ((HostBidRequestMessage)Receive(guest)).Id);

                foreach (NetworkGamer gamer in SessionManager.Session.AllGamers)
                {
                    // The reverse of the guest test: the host's gamer holds seat 0 and the remote
                    // guest seat 1.
                    gamer.Tag = gamer.IsLocal ? 0 : 1;
                }
                LocalMatch match = new LocalMatch(SessionManager.Session);
                TableSpy table = new TableSpy();
                match.AttachUIEvents(table);
                // Each step handles one queued message, then lets the seats act.
                Action pump = () => { match.ProcessNextMessage(); match.ProcessPlayers(); };
                match.StartMatch();
                BidRequestedEventArgs request = null;
                // The assignment inside the condition keeps the request for the checks below.
                h.Until(() => (request = table.Last<BidRequestedEventArgs>()) != null, 10, pump);
                Guid seat1 = match.GetBidOrder()[0];
                Assert.Equal(seat1, request.Target);
                // Kept to show later that the seat's name changed once an AI took it.
                string gamertag = match.GetPlayerNames()[seat1];

                // The guest was asked to bid and leaves instead.
                Message asked = null;
                // Registrations and deal messages arrive first, so packets are skipped until the
                // bid request.
                while (!(asked is HostBidRequestMessage))
                {
                    asked = Receive(guest);
                }
                Assert.Equal(seat1, ((HostBidRequestMessage)asked).Id);
                // Leaving before answering should make the host seat an AI in this seat, which
                // then places the bid.
                guest.Dispose();
                h.Until(() => table.Last<BidPlacedEventArgs>() != null, 10, pump);
                Assert.Equal(seat1, table.Last<BidPlacedEventArgs>().Bidder);
                Assert.NotEqual(gamertag, match.GetPlayerNames()[seat1]);
                match.DetachUIEvents(table);
            }
        }

        [Fact]
        public void TheLobbyHostSeatsAGuestInTheOpenSeatAndKeepsThePrivateOneShut()
        {
            using (GameHarness h = new GameHarness())
            {
                SignedInGamer.SignIn(PlayerIndex.One);
                h.ToMainMenu();
                // Partner seat public, first opponent private, second opponent AI, so only one
                // seat is open to a joining guest.
                Parameters.Partner = SeatPrivacy.Public;
                Parameters.Opponent1 = SeatPrivacy.Private;
                Parameters.Opponent2 = SeatPrivacy.AI;
                h.Game.Components.Add(new GameLobby(h.Game, true));
                h.Frames(2);
                // The lobby host takes seat 0.
                Assert.Equal(0, SessionManager.Session.Host.Tag);
                NetworkSession guest = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1)[0]);
                h.Frames(2);
                // The guest lands in seat 2, the partner seat left public.
                Assert.Equal(2, SessionManager.Session.RemoteGamers[0].Tag);
                // The guest is told the host's seat first, then its own.
                HostRegisterMessage seated = (HostRegisterMessage)Receive(guest);
                Assert.Equal(SessionManager.Session.Host.Id, seated.GamerId);
                Assert.Equal(0, seated.Seat);
                seated = (HostRegisterMessage)Receive(guest);
                Assert.Equal(guest.LocalGamers[0].Id, seated.GamerId);
                Assert.Equal(2, seated.Seat);
                // With the public seat filled, Find returns no session, so the private seat is not
                // offered.
                Assert.Empty(NetworkSession.Find(NetworkSessionType.SystemLink, 1));
                guest.Dispose();
            }
        }
    }
}
