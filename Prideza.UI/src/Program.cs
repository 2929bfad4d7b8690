/*
 * Builds the game, runs its loop until it quits, then disposes it.
 */
namespace Prideza.UI
{
    public static class Program
    {
        public static void Main()
        {
            using (PridezaGame game = new PridezaGame())
            {
                game.Run();
            }
        }
    }
}
