/*
 * Checks LocalMatch's rules directly, with no game or network. SpiedMatch writes four SeatSpy
 * seats into the match's own private _player array and links each seat's Left to the next seat. It
 * sets up a deal or a trick already in progress by writing private LocalMatch fields through
 * reflection. The tests then feed seat actions to the protected Receive handlers and inspect the
 * last message of a given type that seat 0 recorded. Parameters is static, so each test sets the
 * values it depends on before building a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prideza.Engine;
using Prideza.Engine.Match;
using Prideza.Network;
using Prideza.Network.HostMessages;
using Prideza.Network.PlayerMessages;
using Xunit;

namespace Prideza.Tests
{
    /// <summary>
    /// The rules LocalMatch plays by, with seats that record what the match tells them.
    /// </summary>
    public class MatchRuleTests
    {
        /// <summary>
        /// A seat that only records what the match sends it and never answers, so every action
        /// comes from the test.
        /// </summary>
        private class SeatSpy : IPlayer
        {
            /// <summary>
            /// Every message sent to this seat, in the order sent.
            /// </summary>
            public List<Message> Messages = new List<Message>();
            public Guid Id { get; set; }
            public IPlayer Left { get; set; }
            public List<int> Hand { get; set; }
            public List<int> CurrentPlay { get; set; }
            public int Team { get; set; }
            public string Name { get; set; }
            public int Suit { get; set; }
            public void SendMessage(Message outgoingMessage) { Messages.Add(outgoingMessage); }
            public void ReceiveMessage(Message incomingMessage) { }
            public void ProcessNextMessage() { }
        }

        /// <summary>
        /// A match whose four seats are spies, with its state at hand.
        /// </summary>
        private class SpiedMatch : LocalMatch
        {
            public readonly SeatSpy[] Seat = new SeatSpy[4];

            /// <summary>
            /// The cast makes the null resolve to the LocalMatch constructor that takes a Profile.
            /// </summary>
            public SpiedMatch()
                : base((Profile)null)
            {
                // The array returned is the match's own, so writing into it replaces the seats the
                // match plays with.
                IPlayer[] players = (IPlayer[])State("_player");
                for (int i = 0; i < 4; i++)
                {
                    // i % 2 puts seats 0 and 2 on team 0 and seats 1 and 3 on team 1. The score
                    // messages report seats 0 and 2 as the red team.
                    Seat[i] = new SeatSpy { Id = Guid.NewGuid(), Team = i % 2, Name = "Seat" + i, Hand = new List<int>() };
                    players[i] = Seat[i];
                }
                for (int i = 0; i < 4; i++)
                {
                    // Seat 3's Left wraps round to seat 0.
                    Seat[i].Left = Seat[(i + 1) % 4];
                }
            }

            public object State(string field)
            {
                // The lookup uses typeof(LocalMatch) rather than GetType(), because with these
                // flags private fields of a base class are not found through the derived type.
                return typeof(LocalMatch).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            }

            public void Set(string field, object value)
            {
                typeof(LocalMatch).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, value);
            }

            public T Last<T>() where T : Message
            {
                // Returns null when no such message was sent. The tests also read requests
                // addressed to other seats from seat 0's list.
                return Seat[0].Messages.OfType<T>().LastOrDefault();
            }

            /// <summary>
            /// A bid of -1 is a pass. Each helper builds the message with the seat's id, as if it
            /// came from that seat.
            /// </summary>
            public void Bid(int seat, int bid) { ReceiveBid(new PlayerBidMessage(Seat[seat].Id, bid)); }
            public void Suit(int seat, int suit) { ReceiveSuit(new PlayerSuitMessage(Seat[seat].Id, suit)); }
            public void Bury(int seat, params int[] cards) { ReceiveBury(new PlayerBuryMessage(Seat[seat].Id, cards.ToList())); }
            public void Play(int seat, int card) { ReceiveCard(new PlayerCardMessage(Seat[seat].Id, card)); }

            /// <summary>
            /// Seat 3 deals; the hands are dealt from a deck with the given cards at its top.
            /// </summary>
            public void Deal(params int[][] hands)
            {
                // StartRound runs with seat 3 as dealer. The given hands then replace whatever
                // each spy was dealt, but the messages StartRound sent stay in the spies' lists.
                Set("_dealer", Seat[3]);
                StartRound();
                for (int i = 0; i < 4; i++)
                {
                    Seat[i].Hand = hands[i].ToList();
                }
            }

            /// <summary>
            /// A trick in progress in trump 0, led by the seat, with the hand points so far.
            /// </summary>
            public void Trick(int leader, int bid, int highBidder, int[] handPoints, int[] totals, params int[][] hands)
            {
                // Trump 0 is set, along with the bid, the high bidder, the dealer (seat 3), the
                // leader and the seat whose turn it is. Leading off is allowed.
                Set("_trump", 0);
                Set("_bid", bid);
                Set("_highBidder", Seat[highBidder]);
                Set("_dealer", Seat[3]);
                Set("_leader", Seat[leader]);
                Set("_currentTarget", Seat[leader]);
                Set("_allowOff", true);
                // Index 0 of the point arrays is the red team (seats 0 and 2) and index 1 the blue
                // team, as the scores in the hand tests show.
                Set("_currentHand", handPoints);
                Set("_totalPoints", totals);
                for (int i = 0; i < 4; i++)
                {
                    Seat[i].Hand = hands[i].ToList();
                }
            }
        }

        [Fact]
        public void TrumpIsTheSuitAndTheRankThreeOfTheSameColourAndRanksDecideBetweenTrumps()
        {
            // Trump 0: the suit 0-12, and 29 (rank 3 of suit 2); 16 (rank 3 of suit 1) is not.
            Assert.True(LocalMatch.isTrump(0, 0));
            Assert.True(LocalMatch.isTrump(12, 0));
            Assert.True(LocalMatch.isTrump(29, 0));
            Assert.False(LocalMatch.isTrump(16, 0));
            Assert.False(LocalMatch.isTrump(13, 0));
            Assert.True(LocalMatch.isTrump(42, 1));
            Assert.False(LocalMatch.isTrump(52, 0));

            // CompareCards returns 1 when the first card beats the second, -1 when it loses and 0
            // when neither is trump. In trump 0, 3 beats 29 and 29 beats 2, so the same-colour
            // rank three falls between those two cards of the trump suit.
            Assert.Equal(1, LocalMatch.CompareCards(1, 51, 0));
            Assert.Equal(-1, LocalMatch.CompareCards(51, 1, 0));
            Assert.Equal(0, LocalMatch.CompareCards(20, 51, 0));
            Assert.Equal(1, LocalMatch.CompareCards(11, 10, 0));
            Assert.Equal(1, LocalMatch.CompareCards(3, 29, 0));
            Assert.Equal(-1, LocalMatch.CompareCards(29, 3, 0));
            Assert.Equal(1, LocalMatch.CompareCards(29, 2, 0));

            // 13, 16 and 40 hold no trump for suit 0, so the seat is out. Adding 29 brings it back
            // in.
            SeatSpy seat = new SeatSpy { Hand = new List<int> { 13, 16, 40 } };
            Assert.True(LocalMatch.isOut(seat, 0));
            seat.Hand.Add(29);
            Assert.False(LocalMatch.isOut(seat, 0));
        }

        [Fact]
        public void BiddingRaisesFromTheLowBidPassesAndForcesTheDealer()
        {
            Parameters.LowBid = 7;
            Parameters.ForceBid = 9;
            SpiedMatch match = new SpiedMatch();
            match.Deal(new[] { 13 }, new[] { 14 }, new[] { 15 }, new[] { 16 });
            // Bidding starts left of dealer seat 3, so the order is seats 0, 1, 2, 3.
            Assert.Equal(new[] { match.Seat[0].Id, match.Seat[1].Id, match.Seat[2].Id, match.Seat[3].Id }, match.GetBidOrder());
            HostBidRequestMessage request = match.Last<HostBidRequestMessage>();
            Assert.Equal(match.Seat[0].Id, request.Id);
            Assert.Equal(7, request.Minimum);
            Assert.True(request.CanPass);

            // Seat 1 bids out of turn and is ignored: the request sent last is still the very same
            // object.
            match.Bid(1, 10);
            Assert.Same(request, match.Last<HostBidRequestMessage>());
            // Seat 0's 8 becomes the high bid, and seat 1 is asked for at least 9, one above it.
            match.Bid(0, 8);
            Assert.Equal(8, match.Last<HostHighBidMessage>().BidValue);
            request = match.Last<HostBidRequestMessage>();
            Assert.Equal(match.Seat[1].Id, request.Id);
            Assert.Equal(9, request.Minimum);
            match.Bid(1, -1);
            match.Bid(2, -1);
            request = match.Last<HostBidRequestMessage>();
            Assert.Equal(match.Seat[3].Id, request.Id);
            Assert.Equal(9, request.Minimum);
            // After the other three pass, the high bidder, seat 0, is asked for the suit.
            match.Bid(3, -1);
            Assert.Equal(match.Seat[0].Id, match.Last<HostSuitRequestMessage>().Id);

            // Nobody bids: the dealer must bid the force bid.
            match.Deal(new[] { 13 }, new[] { 14 }, new[] { 15 }, new[] { 16 });
            match.Bid(0, -1);
            match.Bid(1, -1);
            match.Bid(2, -1);
            request = match.Last<HostBidRequestMessage>();
            Assert.Equal(match.Seat[3].Id, request.Id);
            Assert.Equal(9, request.Minimum);
            Assert.False(request.CanPass);
            match.Bid(3, 9);
            Assert.Equal(match.Seat[3].Id, match.Last<HostSuitRequestMessage>().Id);
        }

        [Fact]
        public void AboveThirteenOnlyAnAceDeuceMayRaise()
        {
            SpiedMatch match = new SpiedMatch();
            // 26 and 38 both lie in suit 2's range 26 to 38, so seat 2 holds an ace-deuce in suit
            // 2 and none in suit 1. Seat 1's 14 and 20 give none.
            match.Deal(new[] { 13 }, new[] { 14, 20 }, new[] { 26, 38 }, new[] { 16 });
            match.Bid(0, 13);
            // After a bid of 13, seat 1 is offered a minimum of -1. Seat 2 is offered 14.
            Assert.Equal(-1, match.Last<HostBidRequestMessage>().Minimum);
            Assert.False(match.AceDeuce(match.Seat[1].Id));
            match.Bid(1, -1);
            Assert.True(match.AceDeuce(match.Seat[2].Id));
            Assert.True(match.SuitAceDeuce(match.Seat[2].Id, 2));
            Assert.False(match.SuitAceDeuce(match.Seat[2].Id, 1));
            Assert.Equal(14, match.Last<HostBidRequestMessage>().Minimum);
        }

        [Fact]
        public void TheSuitCallCullsNonTrumpsCompletesHandsToSixAndAsksTheDealerToBury()
        {
            SpiedMatch match = new SpiedMatch();
            // Trump 0: the dealer holds nine trumps, the others none.
            match.Deal(Enumerable.Range(13, 9).ToArray(), new[] { 22, 23, 24, 25, 26, 27, 28, 30, 31 },
                Enumerable.Range(32, 9).ToArray(), Enumerable.Range(0, 9).ToArray());
            // The deck is rewritten so its first 36 entries are the cards already dealt and
            // positions 36 to 51 hold rest. _topDeck 36 makes drawing start at rest[0].
            int[] deck = (int[])match.State("_deck");
            int[] rest = { 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 9, 10, 11, 12, 29 };
            Array.Copy(Enumerable.Range(13, 28).Concat(Enumerable.Range(0, 9)).ToArray(), deck, 36);
            Array.Copy(rest, 0, deck, 36, 16);
            match.Set("_topDeck", 36);
            match.Bid(0, -1);
            match.Bid(1, -1);
            match.Bid(2, -1);
            match.Bid(3, 7);
            match.Suit(3, 0);

            // One cull message is recorded per seat. Seats 0 and 1 held no trump and draw six
            // cards each from the deck in seat order. Seat 2 then takes the four left (10, 11, 12,
            // 29) and ends with six cards.
            Assert.Equal(4, match.Seat[0].Messages.OfType<HostCullHandMessage>().Count());
            Assert.Equal(new[] { 41, 42, 43, 44, 45, 46 }, match.Seat[0].Hand);
            Assert.Equal(new[] { 47, 48, 49, 50, 51, 9 }, match.Seat[1].Hand);
            Assert.Equal(6, match.Seat[2].Hand.Count);
            Assert.Equal(new[] { 10, 11, 12, 29 }, match.Seat[2].Hand.Take(4));
            Assert.Equal(Enumerable.Range(0, 9), match.Seat[3].Hand);
            // The dealer keeps all nine trumps and is asked to bury. Nobody is asked to play until
            // it does.
            Assert.Equal(match.Seat[3].Id, match.Last<HostBuryRequestMessage>().Player);
            Assert.Null(match.Last<HostPlayRequestMessage>());

            // 50 is not in the dealer's hand, so this bury is ignored and all nine cards stay.
            match.Bury(3, 0, 1, 50);
            Assert.Equal(9, match.Seat[3].Hand.Count);
            match.Bury(3, 0, 1, 2);
            Assert.Equal(new[] { 3, 4, 5, 6, 7, 8 }, match.Seat[3].Hand);
            Assert.Equal(new[] { 0, 1, 2 }, match.Last<HostBuryMessage>().Buried);
            // After burying 0, 1 and 2, the dealer, as high bidder, is asked to lead.
            Assert.Equal(match.Seat[3].Id, match.Last<HostPlayRequestMessage>().Id);
        }

        [Fact]
        public void ADealerShortOfTrumpsIsToppedUpFromItsDiscardsAndLeads()
        {
            SpiedMatch match = new SpiedMatch();
            match.Deal(Enumerable.Range(13, 9).ToArray(), new[] { 22, 23, 24, 25, 26, 27, 28, 30, 31 },
                Enumerable.Range(32, 9).ToArray(), new[] { 0, 1, 2, 41, 42, 43, 44, 45, 46 });
            int[] deck = (int[])match.State("_deck");
            Array.Copy(new[] { 47, 48, 49, 50, 51, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 29 }, 0, deck, 36, 16);
            // Seat 3 is made high bidder with its turn, skipping the bidding.
            match.Set("_topDeck", 36);
            match.Set("_highBidder", match.Seat[3]);
            match.Set("_currentTarget", match.Seat[3]);
            match.Suit(3, 0);

            // The dealer holds only the trumps 0, 1 and 2, so its own discards 41, 42 and 43 bring
            // the hand up to six. Nothing is taken from the deck.
            Assert.Equal(new[] { 0, 1, 2, 41, 42, 43 }, match.Seat[3].Hand);
            Assert.Equal(match.Seat[3].Id, match.Last<HostPlayRequestMessage>().Id);
        }

        [Fact]
        public void APlayerWithoutTrumpIsOutOfATrumpTrickAndRankZeroScoresForTheTeamThatPlayedIt()
        {
            SpiedMatch match = new SpiedMatch();
            match.Trick(0, 7, 0, new[] { 0, 0 }, new[] { 0, 0 },
                new[] { 12, 14 }, new[] { 0, 15 }, new[] { 20, 21 }, new[] { 3, 22 });

            match.Play(0, 12);
            Assert.Equal(match.Seat[1].Id, match.Last<HostPlayRequestMessage>().Id);
            // Seat 0 led the trump 12, so seat 1 may not play off.
            Assert.False(match.Last<HostPlayRequestMessage>().CanOff);
            // 15 is not trump while seat 1 holds the trump 0, so the play is refused and the hand
            // is unchanged.
            match.Play(1, 15);
            Assert.Equal(new[] { 0, 15 }, match.Seat[1].Hand);
            match.Play(1, 0);
            // Seat 2 holds no trump, so it is declared out, its hand is emptied and the turn
            // passes to seat 3.
            Assert.Equal(match.Seat[2].Id, match.Last<HostPlayerOutMessage>().Player);
            Assert.Empty(match.Seat[2].Hand);
            Assert.Equal(match.Seat[3].Id, match.Last<HostPlayRequestMessage>().Id);
            match.Play(3, 3);

            HostRoundPointsMessage points = match.Last<HostRoundPointsMessage>();
            Assert.Equal(new[] { match.Seat[0].Id, match.Seat[2].Id }, points.RedTeam);
            Assert.Equal(6, points.RedTeamPoints);
            // Red scores 6 and blue 1, the blue point coming from the rank-zero card 0 that seat 1
            // played.
            Assert.Equal(1, points.BlueTeamPoints);
            Assert.Equal(match.Seat[0].Id, points.RoundWinner);
            // Seat 0's 12 wins the trick, so seat 0 leads the next, and this time it may play off.
            Assert.Equal(match.Seat[0].Id, match.Last<HostPlayRequestMessage>().Id);
            Assert.True(match.Last<HostPlayRequestMessage>().CanOff);
        }

        /// <summary>
        /// Plays a last trick that scores nothing, with seat 0 leading, and returns the totals.
        /// </summary>
        private static HostHandPointsMessage ScoreHand(SpiedMatch match, int bid, int highBidder, int[] handPoints, int[] totals)
        {
            // Each seat holds one card, so the four plays finish the hand and trigger scoring.
            match.Trick(0, bid, highBidder, handPoints, totals, new[] { 1 }, new[] { 2 }, new[] { 4 }, new[] { 5 });
            for (int seat = 0; seat < 4; seat++)
            {
                match.Play(seat, new[] { 1, 2, 4, 5 }[seat]);
            }
            return match.Last<HostHandPointsMessage>();
        }

        [Fact]
        public void AHandScoresAMadeBidAFailedBidAndTheDoublingAboveThirteen()
        {
            Parameters.WinPoint = 1000;
            SpiedMatch match = new SpiedMatch();
            HostHandPointsMessage made = ScoreHand(match, 7, 0, new[] { 9, 5 }, new[] { 10, 20 });
            // Red bid 7 and made 9, so 10 + 9 = 19. Blue adds its 5 points: 20 + 5 = 25.
            Assert.Equal(19, made.RedTeamScore);
            Assert.Equal(25, made.BlueTeamScore);

            HostHandPointsMessage failed = ScoreHand(new SpiedMatch(), 10, 1, new[] { 5, 9 }, new[] { 0, 0 });
            Assert.Equal(5, failed.RedTeamScore);
            // Blue bid 10 but took 9, so it loses the bid: 0 - 10 = -10. Red still scores its 5.
            Assert.Equal(-10, failed.BlueTeamScore);

            // Bid 14 making 14 gives 28, bid 15 with 14 gives 56, and bid 15 with 13 gives -28.
            Assert.Equal(28, ScoreHand(new SpiedMatch(), 14, 0, new[] { 14, 0 }, new[] { 0, 0 }).RedTeamScore);
            Assert.Equal(56, ScoreHand(new SpiedMatch(), 15, 0, new[] { 14, 0 }, new[] { 0, 0 }).RedTeamScore);
            Assert.Equal(-28, ScoreHand(new SpiedMatch(), 15, 0, new[] { 13, 1 }, new[] { 0, 0 }).RedTeamScore);

            // Below the win point the next hand is dealt by the next seat.
            Assert.Equal(match.Seat[0].Id, match.Last<HostDeckMessage>().Id);
            Assert.Null(match.Last<HostGameCompleteMessage>());
        }

        [Fact]
        public void TheGameEndsWhenATeamReachesTheWinPoint()
        {
            Parameters.WinPoint = 62;
            SpiedMatch match = new SpiedMatch();
            // Blue bid 7 and made 12, so 50 + 12 = 62 reaches the win point. The game ends and no
            // new deck is sent.
            ScoreHand(match, 7, 1, new[] { 2, 12 }, new[] { 40, 50 });
            HostGameCompleteMessage complete = match.Last<HostGameCompleteMessage>();
            Assert.False(complete.RedTeamWin);
            Assert.True(complete.BlueTeamWin);
            Assert.Null(match.Last<HostDeckMessage>());

            match = new SpiedMatch();
            // The same totals reversed give the win to red.
            ScoreHand(match, 7, 0, new[] { 12, 2 }, new[] { 50, 40 });
            Assert.True(match.Last<HostGameCompleteMessage>().RedTeamWin);
        }
    }
}
