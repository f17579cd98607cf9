// Stand-in for the diagnostics tools that LordaRix starts: HP Battery Check (HPBC.exe) and HP PC Hardware
// Diagnostics Windows (version 1.5.6.0). Installed under the tool's own file name, it prints that name and
// the arguments it was started with, and appends them as a line to the file that DIAG_LOG names, when set.
using System;
using System.IO;

namespace DiagTool
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string program = Environment.GetCommandLineArgs()[0];
            string line = program.Substring(program.LastIndexOfAny(new[] { '/', '\\' }) + 1) + " " + string.Join(" ", args);
            Console.WriteLine(line);
            string log = Environment.GetEnvironmentVariable("DIAG_LOG");
            if (!string.IsNullOrEmpty(log))
            {
                File.AppendAllText(log, line + Environment.NewLine);
            }
        }
    }
}
