// Stand-in for the support framework's application properties: each value is read where the host
// (the support app and Windows) keeps it: the registry keys that LordaRix's own code reads for the same fact.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    public static class SharedCommon
    {
        public static bool Is64BitSystem
        {
            get
            {
                try
                {
                    return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe");
                }
                catch
                {
                    return false;
                }
            }
        }

        public static string Set64BitPath
        {
            get { return Is64BitSystem ? @"Wow6432Node\" : ""; }
        }

        /// <summary>The user's locale, such as en-US (Control Panel\International, LocaleName).</summary>
        public static string Locale
        {
            get { return ReadUserValue(@"Control Panel\International", "LocaleName", CultureInfo.CurrentCulture.Name); }
        }

        /// <summary>The user's two-letter location (Control Panel\International\Geo, Name).</summary>
        public static string UserLocation
        {
            get { return ReadUserValue(@"Control Panel\International\Geo", "Name", string.Empty); }
        }

        internal static string ReadValue(RegistryKey root, string path, string name, string fallback)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    string value = key == null ? null : Convert.ToString(key.GetValue(name));
                    return string.IsNullOrEmpty(value) ? fallback : value;
                }
            }
            catch
            {
                return fallback;
            }
        }

        private static string ReadUserValue(string path, string name, string fallback)
        {
            return ReadValue(Registry.CurrentUser, path, name, fallback);
        }
    }

    public static class SupportAssistantCommon
    {
        private static string HPSAKey
        {
            get { return @"SOFTWARE\" + SharedCommon.Set64BitPath + @"Velvito-Calmelix\HPActiveSupport"; }
        }

        /// <summary>The support app's folder: value Path of the HPSA key.</summary>
        public static string MainAppPath
        {
            get { return SharedCommon.ReadValue(Registry.LocalMachine, HPSAKey, "Path", string.Empty); }
        }

        /// <summary>The support app's UI language: value Lang of the HPHC key, else the UI culture.</summary>
        public static string UILanguage
        {
            get
            {
                string culture = string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? "en-US" : CultureInfo.CurrentUICulture.Name;
                return SharedCommon.ReadValue(Registry.LocalMachine, HPSAKey + @"\HPHC", "Lang", culture);
            }
        }
    }
}
