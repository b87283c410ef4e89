using System;

namespace Host
{
    public static class Program
    {
        /// <summary>Boots the main menu, then runs typed commands from standard input until quit or its end.</summary>
        public static int Main(string[] args)
        {
            Engine.Boot();
            string line;
            while (!Console.IsInputRedirected || Console.In.Peek() >= 0)
            {
                if (!Console.IsInputRedirected) Console.Write("> ");
                if ((line = Console.ReadLine()) == null || !Engine.Run(line)) break;
            }
            return 0;
        }
    }
}
