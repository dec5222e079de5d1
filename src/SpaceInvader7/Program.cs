/*
 * Runs Game1 and disposes it when the run ends.
 */
namespace SpaceInvader7
{
    public static class Program
    {
        public static void Main()
        {
            using (var game = new Game1())
            {
                game.Run();
            }
        }
    }
}
