/*
 * Runs the game in a loop, building a fresh Game1 for each pass and starting it again whenever
 * restart_on_exit is true after Run returns.
 */
#region Using Statements
using System;
#endregion

namespace ProjectOne
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            do {
                Game1.restart_on_exit = false;
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            } while (Game1.restart_on_exit);
        }
    }
}
