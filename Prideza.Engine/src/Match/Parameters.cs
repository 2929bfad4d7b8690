namespace Prideza.Engine.Match
{
    public class Parameters
    {
        public static int WinPoint { get; set; }

        public static int ForceBid { get; set; }

        public static int LowBid { get; set; }

        public static SeatPrivacy Partner { get; set; }

        public static SeatPrivacy Opponent1 { get; set; }

        public static SeatPrivacy Opponent2 { get; set; }

        public static bool LocalGame { 

            get
            {
                // True only when partner and both opponents are AI.
                return (Partner == SeatPrivacy.AI && Opponent1 == SeatPrivacy.AI && Opponent2 == SeatPrivacy.AI);
            }
        
        }

        public static int PrivateSeats
        {
            get
            {
                int result = 0;
                result = result + (Partner == SeatPrivacy.Private ? 1 : 0);
                result = result + (Opponent1 == SeatPrivacy.Private ? 1 : 0);
                result = result + (Opponent2 == SeatPrivacy.Private ? 1 : 0);
                return result;
            }
        }

        public static int Seats
        {
            get
            {
                // Counts the seats that are not AI: 1 for seat 0, plus one for each of
                // Partner, Opponent1 and Opponent2 that is not AI.
                return 4 - (Partner != SeatPrivacy.AI ? 0 : 1) - (Opponent1 != SeatPrivacy.AI ? 0 : 1) - (Opponent2 != SeatPrivacy.AI ? 0 : 1);
            }
        
        }
    }
}
