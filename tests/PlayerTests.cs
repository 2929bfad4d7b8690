/*
 * Drives LocalPlayer and AIPlayer with host messages directly, with no network session. Until
 * repeats a step, sleeping between tries, and fails after ten seconds; Table seats a player with
 * three AIs linked in a ring through Left. The tests check the team and bid flags shown for bid
 * requests, that a seat hands out one message at a time while its handling is unfinished, and that
 * an AI answers a low minimum with a bid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Prideza.Engine;
using Prideza.Engine.Match;
using Prideza.Engine.Player;
using Prideza.Events;
using Prideza.Network;
using Prideza.Network.ActionMessages;
using Prideza.Network.HostMessages;
using Prideza.Network.PlayerMessages;
using Xunit;

namespace Prideza.Tests
{
    /// <summary>
    /// What a seat makes of the match's requests.
    /// </summary>
    public class PlayerTests
    {
        private static void Until(Func<bool> condition, Action step)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails the test with "timed out" once ten seconds of wall time pass without the
                // condition holding.
                Assert.True(watch.Elapsed.TotalSeconds < 10, "timed out");
                step();
                // The short sleep gives the seat's work time to finish between steps.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Seats the player at seat 0 of a table whose other seats are AIs.
        /// </summary>
        private static IPlayer[] Table(LocalMatch match, IPlayer player)
        {
            IPlayer[] seats = { player, new AIPlayer(match), new AIPlayer(match), new AIPlayer(match) };
            for (int i = 0; i < 4; i++)
            {
                // Each seat's Left is the next seat, and seat 3 wraps to seat 0; seat 2 is two to
                // the left of seat 0, its partner.
                seats[i].Left = seats[(i + 1) % 4];
            }
            return seats;
        }

        [Fact]
        public void TheLocalSeatSeesItsOwnAndItsPartnersBidRequestsAsItsTeams()
        {
            LocalMatch match = new LocalMatch((Profile)null);
            LocalPlayer player = new LocalPlayer(match, null);
            IPlayer[] seats = Table(match, player);
            TableSpy table = new TableSpy();
            player.UIEvent += table.UIEvent;

            // Traced: seat 1 is an opponent (our team false), seat 2 the partner and seat 0 itself
            // (both true); only seat 0's own request can bid.
            foreach (int seat in new[] { 1, 2, 0 })
            {
                player.SendMessage(new HostBidRequestMessage(seats[seat].Id, 7, true));
            }
            Until(() => table.Shown.Count == 3, player.ProcessNextMessage);
            // The cast holds because only the three bid requests are shown.
            List<BidRequestedEventArgs> requests = table.Shown.Cast<BidRequestedEventArgs>().ToList();
            Assert.Equal(new[] { false, true, true }, requests.Select(r => r.OurTeam));
            Assert.Equal(new[] { false, false, true }, requests.Select(r => r.CanBid));
        }

        [Fact]
        public void ASeatHandsOutOneMessageUntilItsWorkerCompletes()
        {
            LocalPlayer player = new LocalPlayer(new LocalMatch((Profile)null), null);
            ManualResetEventSlim gate = new ManualResetEventSlim();
            int shown = 0;
            // Each handler blocks on the gate, so handling of the first message cannot finish
            // until the gate is set.
            player.UIEvent += (sender, e) => { gate.Wait(); Interlocked.Increment(ref shown); };
            Queue<Message> queued = (Queue<Message>)GameHarness.Get(player, "_eventQueue");

            player.SendMessage(new HostAbandonedMessage());
            player.SendMessage(new HostAbandonedMessage());
            // The second call finds the first message still being handled and takes nothing, which
            // is why one message remains queued.
            player.ProcessNextMessage();
            player.ProcessNextMessage();
            Assert.Single(queued);
            gate.Set();
            // Once released, the remaining message is handed out and both are shown.
            Until(() => shown == 2, player.ProcessNextMessage);
        }

        [Fact]
        public void AnAIAskedWithALowMinimumStillAnswers()
        {
            LocalMatch match = new LocalMatch((Profile)null);
            AIPlayer ai = new AIPlayer(match);
            Table(match, ai);
            ai.Hand.AddRange(new[] { 0, 12, 11, 10, 9, 8, 7, 6, 5 });
            // The match's private queue, where a seat's replies land.
            Queue<Message> received = (Queue<Message>)GameHarness.Get(match, "_messageQueue");

            // A minimum of 4 is asked; the AI's answer must be exactly 4.
            ai.SendMessage(new HostBidRequestMessage(ai.Id, 4, true));
            Until(() => received.Count > 0, ai.ProcessNextMessage);
            PlayerBidMessage bid = (PlayerBidMessage)received.Dequeue();
            Assert.Equal(ai.Id, bid.Id);
            Assert.Equal(4, bid.Bid);
        }
    }
}
