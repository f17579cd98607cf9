using System;
using System.Diagnostics;
using System.Web;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace LordaRix.Utilities
{
    static class ProcessLauncherHelper
    {
        /// <summary>
        /// Start a process; a failure is logged
        /// </summary>
        public static void LaunchProcess(ProcessStartInfo startInfo)
        {
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when launching " + startInfo.FileName + ": " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Open the URL in the user's browser through the Windows shell, so that the browser never starts elevated
        /// </summary>
        public static void LaunchURL(string url)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In launcher, open the URL: " + url, DebugLog.IndentType.None);
            }
            LaunchProcess(new ProcessStartInfo("explorer.exe", "\"" + url + "\""));
        }

        /// <summary>
        /// Open the redirector that HPSA 7 registers, with the action and the PC's facts as query parameters
        /// </summary>
        public static void LaunchRedirector(string action)
        {
            string redirector = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSF_HKLM + @"\RegURL"))
                {
                    if (key != null)
                    {
                        redirector = (string)key.GetValue("Redirector", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when reading the redirector: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }

            if (string.IsNullOrEmpty(redirector))
            {
                ErrorWindow.SetErrorWindow();
                return;
            }

            string uiLanguage = Common.UILanguage;
            string url = redirector + (redirector.Contains("?") ? "&" : "?") + "action=" + HttpUtility.UrlEncode(action)
                + "&lc=" + uiLanguage.Substring(0, 2) + "&cc=" + uiLanguage.Substring(uiLanguage.Length - 2)
                + "&pn=" + HttpUtility.UrlEncode(Common.GetProductNumber())
                + "&pl=" + HttpUtility.UrlEncode(Common.GetTwoCodeProuctLineFromRegistry())
                + "&os=" + HttpUtility.UrlEncode(Common.GetOSMajorVersion())
                + "&hpsa=" + HttpUtility.UrlEncode(Common.GetHPSAVersion);
            LaunchURL(url);
        }
    }
}
