/*
 * Reads the options and creates the data directory, then starts the game. After that it passes
 * each line of standard input to Game.Execute, echoing the line with a "> " prefix and printing
 * any report that is not empty. It stops when input ends or after a line that trims to "quit".
 */
using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start of the game: options, then one command a line from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "water-data");
            bool forceGdpr = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    // The path is the next argument, which is then skipped. A final "--data" with
                    // no value after it is ignored, and the temp-directory default stays.
                    data = args[++i];
                }
                else if (args[i] == "--force-gdpr")
                {
                    forceGdpr = true;
                }
            }
            Directory.CreateDirectory(data);

            Game.Start(data, forceGdpr);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                string report = Game.Execute(line);
                if (report.Length > 0)
                {
                    Console.WriteLine(report);
                }
                // Execute has already run "quit" as a pause before the loop stops. The line is
                // compared trimmed, so spaces around it are allowed.
                if (line.Trim() == "quit")
                {
                    break;
                }
            }
            return 0;
        }
    }
}
