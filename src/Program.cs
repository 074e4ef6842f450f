/*
 * Entry point: runs the Controller game, disposing it when Run returns.
 */
namespace RenbeVan
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Controller game = new Controller())
            {
                game.Run();
            }
        }
    }
}
