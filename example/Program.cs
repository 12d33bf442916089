using System;

namespace Example
{
    /// <summary>The start: plays the engine's part (it would load build scene 0) and runs frames.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("No boot scene yet: the game's root is not in the build.");
            return 0;
        }
    }
}
