// Stand-in for the support framework's debug log: appends each message to the file that the
// environment variable HPSF_DEBUG_LOG names; logs nothing when it is unset.
using System;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class DebugLog
    {
        public enum IndentType { None, Increase, Decrease }

        private static readonly object sync = new object();
        private static readonly string logFile = Environment.GetEnvironmentVariable("HPSF_DEBUG_LOG");
        private static string appName = string.Empty;

        public static bool IsDebug
        {
            get { return !string.IsNullOrEmpty(logFile); }
        }

        public static void Init(string name, bool append, bool verbose)
        {
            appName = name;
        }

        public static void LogDebugMessage(string message)
        {
            LogDebugMessage(message, IndentType.None);
        }

        public static void LogDebugMessage(string message, IndentType indent)
        {
            if (!IsDebug)
            {
                return;
            }
            lock (sync)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("s") + " [" + appName + "] " + message + Environment.NewLine);
            }
        }

        // Messages are written as they come, so there is nothing left to flush.
        public static void Flush(bool close)
        {
        }
    }
}
