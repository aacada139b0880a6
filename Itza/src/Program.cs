using System;

namespace Itza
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
            // The using block disposes the game before the catch runs. Any exception that escapes
            // Run is then handed to ExceptionTrap, which runs its own loop.
            try
            {
                using (Itza itza = new Itza())
                {
                    itza.Run();
                }
            }
            catch (Exception e)
            {
                using (ExceptionTrap trap = new ExceptionTrap(e))
                {
                    trap.Run();
                }
            }
        }
    }
}
