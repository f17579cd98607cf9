using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LordaRix.Tests
{
    /// <summary>
    /// A machine of its own for each test: registry (MONO_REGISTRY_PATH), HOME and working folder in a temporary
    /// folder, stubs/bin on PATH. Run starts LordaRix.exe under Mono as the support app does; OpenedUrls reads
    /// what the explorer.exe stand-in recorded.
    /// </summary>
    public sealed class LordaRixMachine : IDisposable
    {
        public const string HKLM = "LocalMachine";
        public const string HKCU = "CurrentUser";
        public const string HKCR = "ClassesRoot";
        public const string HKU = "Users";

        public static readonly string RepositoryRoot = FindRepositoryRoot();
        public static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A fresh GUID folder per instance keeps tests that run in parallel from sharing a
        /// registry, HOME or log files. "N" gives 32 hex digits with no hyphens.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "lordarix-" + Guid.NewGuid().ToString("N"));
        public string RegistryPath => Path.Combine(Root, "registry");
        public string Home => Path.Combine(Root, "home");
        public string WorkFolder => Path.Combine(Root, "work");
        public string DebugLogFile => Path.Combine(Root, "debug.log");
        private string ExplorerLog => Path.Combine(Root, "explorer.log");

        /// <summary>More environment variables for the runs.</summary>
        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public LordaRixMachine()
        {
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(WorkFolder);
        }

        /// <summary>Starts LordaRix.exe with the arguments and returns what it printed once it and all it started have ended.</summary>
        public string Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so one holding spaces, such as
            // "/Search=no sound", reaches LordaRix.exe as a single argument.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(ProgramFolder, "LordaRix.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = WorkFolder
            };
            // Only the non-HKCU hives go here. HKCU is kept under HOME, which is why ValuesFile
            // splits on the hive.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryPath;
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["PATH"] = Path.Combine(RepositoryRoot, "stubs", "bin") + ":" + System.Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["EXPLORER_LOG"] = ExplorerLog;
            start.EnvironmentVariables["HPSF_DEBUG_LOG"] = DebugLogFile;
            // Caller entries are applied last, so they can override any of the variables set
            // above.
            foreach (var variable in Environment)
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }

            using (Process process = Process.Start(start))
            {
                // Output is read while the process runs, so a child that fills the pipe cannot
                // block. The read ends only when every process holding the pipe has closed it.
                var output = process.StandardOutput.ReadToEndAsync();
                if (!output.Wait(TimeSpan.FromSeconds(90)))
                {
                    process.Kill();
                    throw new TimeoutException("LordaRix did not end: " + string.Join(" ", args));
                }
                // The output can end before the exit status is set, so this waits for the process
                // itself as well.
                process.WaitForExit();
                WaitForStartedPrograms();
                return output.Result;
            }
        }

        /// <summary>Programs started through the shell don't share the output: waits while one that inherited this machine's environment runs.</summary>
        private void WaitForStartedPrograms()
        {
            // Entries in /proc/<pid>/environ are NUL-separated. The trailing \0 stops this log
            // path from matching another machine's longer path that starts with it.
            string mark = "EXPLORER_LOG=" + ExplorerLog + "\0";
            // This polls at most 900 times at 100 ms, about 90 seconds. After that it returns
            // without throwing.
            for (int wait = 0; wait < 900 && Directory.GetDirectories("/proc").Any(process => HasMark(process, mark)); wait++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        private static bool HasMark(string process, string mark)
        {
            try
            {
                // Only numeric /proc entries are processes. One that has ended, or whose environ
                // can't be read, counts as unmarked.
                return char.IsDigit(Path.GetFileName(process)[0]) && File.ReadAllText(Path.Combine(process, "environ")).Contains(mark);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string[] OpenedUrls => File.Exists(ExplorerLog) ? File.ReadAllLines(ExplorerLog) : new string[0];

        /// <summary>Writes a value the way Mono's file-backed registry keeps it (int or string).</summary>
        public void SetValue(string hive, string key, string name, object value)
        {
            string file = ValuesFile(hive, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            // Any earlier value of the same name is dropped first, so each name appears once.
            values.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            // Only int is stored with type "int". Every other value is stored as a string via
            // ToString.
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : "string"), value.ToString()));
            values.Save(file);
        }

        /// <summary>The value as text, or null when there is none.</summary>
        public string GetValue(string hive, string key, string name)
        {
            string file = ValuesFile(hive, key);
            // This returns the first value of that name. Both a missing file and a missing value
            // give null.
            return File.Exists(file) ? XElement.Load(file).Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault() : null;
        }

        private string ValuesFile(string hive, string key)
        {
            string hiveRoot = hive == HKCU ? Path.Combine(Home, ".mono", "registry", hive) : Path.Combine(RegistryPath, hive);
            // The key becomes lower-case folders, e.g. "SOFTWARE\HP\Devices" becomes
            // "software/hp/devices".
            return Path.Combine(hiveRoot, key.Replace('\\', '/').ToLowerInvariant(), "values.xml");
        }

        public void Dispose()
        {
            try
            {
                // An IOException, e.g. from a file still in use, leaves the folder behind. Other
                // exceptions propagate.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private static string FindRepositoryRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the build output to the folder holding LordaRix.sln. If no folder
            // up to the root has it, the walk throws.
            while (!File.Exists(Path.Combine(folder, "LordaRix.sln")))
            {
                // BaseDirectory ends with '/'. Without the trim, GetDirectoryName would return the
                // same folder and the loop would never move.
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}
