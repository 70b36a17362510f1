using System;

namespace Example
{
    internal static class Program
    {
        /// <summary>Builds the scene, loads the mods, then runs one command a line from standard input.</summary>
        private static void Main(string[] args)
        {
            Commands.Start(args.Length > 0 ? args[0] : "data");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var output = Commands.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
        }
    }
}
