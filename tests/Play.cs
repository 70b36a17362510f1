using System;
using System.IO;
using System.Text;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the example host on a script of commands and returns all it printed.</summary>
    internal static class Play
    {
        internal static string NewDataFolder() => Directory.CreateTempSubdirectory("mods").FullName;

        internal static string Run(string dataFolder, string script)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Commands.Start(dataFolder);
                foreach (var line in script.Split('\n'))
                    output.WriteLine(Commands.Run(line));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        internal static string Run(string script) => Run(NewDataFolder(), script);

        /// <summary>The line that the last command of the script printed.</summary>
        internal static string Last(string output) => output.TrimEnd().Split('\n')[^1].Trim();
    }
}
