namespace NapalmMorning
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Dispose runs when Run returns, releasing the game's graphics and content.
            using (var game = new NapalmMorningGame())
                game.Run();
        }
    }
}
