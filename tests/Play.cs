using System;
using System.IO;
using System.Linq;
using Example;
using MSCLoader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the example host on commands and returns all it printed.</summary>
    internal static class Play
    {
        internal static string NewDataFolder() => Directory.CreateTempSubdirectory("mods").FullName;

        static string Capture(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Starts the example on the data folder, then runs the script.</summary>
        internal static string Run(string dataFolder, string script) => Capture(() => Commands.Start(dataFolder)) + Do(script);

        internal static string Run(string script) => Run(NewDataFolder(), script);

        internal static string Do(string script) => Capture(() =>
        {
            foreach (var line in script.Split('\n'))
                Console.WriteLine(Commands.Run(line));
        });

        /// <summary>The number of the control of the last pass whose text is this, else contains it; skip passes over earlier ones.</summary>
        internal static int Number(string text, int skip = 0)
        {
            var numbered = Host.Controls.Select((c, i) => (c, i)).ToList();
            var exact = numbered.Where(x => x.c.text == text).ToList();
            return (exact.Count > skip ? exact : numbered.Where(x => x.c.text?.Contains(text) == true)).Skip(skip).First().i + 1;
        }

        /// <summary>The number of a control of that kind ("text", "slider") in the last pass.</summary>
        internal static int Kind(string kind, int skip = 0) =>
            Host.Controls.Select((c, i) => (c, i)).Where(x => x.c.kind == kind).Skip(skip).First().i + 1;

        /// <summary>Clicks the control and runs one frame.</summary>
        internal static string Click(string text, int skip = 0) => Do($"click {Number(text, skip)}\nframes 1");

        internal static string Gui() => Do("gui");

        /// <summary>The line that the last command of the script printed.</summary>
        internal static string Last(string output) => output.TrimEnd().Split('\n')[^1].Trim();
    }
}
