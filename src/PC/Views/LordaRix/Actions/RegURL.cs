using System;
using System.Web;
using IXVEVO.SupportFramework.Common.Utilities;
using LordaRix.Utilities;
using Microsoft.Win32;

namespace LordaRix.Actions
{
    class RegURL
    {
        /// <summary>
        /// Open the device's own link, else the page registered for the action, with the query parameters the start asked for
        /// </summary>
        public void OpenRegURL(string urlName, string serialNumber, string linkName)
        {
            string url = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(linkName))
                {
                    url = GetDeviceLink(serialNumber, linkName);
                }

                if (string.IsNullOrEmpty(url))
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSF_HKLM + @"\RegURL"))
                    {
                        if (key != null)
                        {
                            url = (string)key.GetValue(urlName, string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when reading the page of " + urlName + ": " + ex.ToString(), DebugLog.IndentType.None);
                }
            }

            if (string.IsNullOrEmpty(url))
            {
                ErrorWindow.SetErrorWindow();
                return;
            }

            if (!string.IsNullOrEmpty(Parser.search))
            {
                url += Parser.doNotneedencode ? Parser.replacedSearch : "&search=" + HttpUtility.UrlEncode(Parser.search);
            }
            if (Parser.IsSendingSerialNumber && !string.IsNullOrEmpty(serialNumber))
            {
                url += "&SerialNumber=" + HttpUtility.UrlEncode(serialNumber);
            }
            if (Parser.IsUsingCCC && !string.IsNullOrEmpty(Parser.GetCCC()))
            {
                url += "&cc=" + Parser.GetCCC();
            }
            if (Parser.IsSendStateData)
            {
                url += "&StateData=" + Parser.GetEncodedStateData();
            }
            if (Parser.IsSendingContactInfo)
            {
                url += "&ci=" + Parser.CiGuid;
            }

            int query = url.IndexOf('&');
            if (query != -1 && !url.Contains("?"))
            {
                url = url.Substring(0, query) + "?" + url.Substring(query + 1);
            }
            ProcessLauncherHelper.LaunchURL(url);
        }

        /// <summary>
        /// The link of the host PC (no serial number or its own), of a device below it, else of a device of the user
        /// </summary>
        private string GetDeviceLink(string serialNumber, string linkName)
        {
            using (RegistryKey hostKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
            {
                if (hostKey != null && (string.IsNullOrEmpty(serialNumber) || serialNumber == Common.GetDeviceRegValue(hostKey, "SerialNumber")))
                {
                    return Common.GetDeviceRegValue(hostKey, linkName);
                }
            }

            using (RegistryKey deviceKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM + "\\" + serialNumber) ?? Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU + "\\" + serialNumber))
            {
                return deviceKey == null ? string.Empty : Common.GetDeviceRegValue(deviceKey, linkName);
            }
        }
    }
}
