// Stand-in for the support app's PC state data: each fact is computed from this machine or read from the
// values the support app keeps for a device (the host PC's Devices key, a device's own key below it or
// under HKCU) and for itself (the HPSA key).
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace ContactTechnicalSupport.Model
{
    public class PCStateData
    {
        private static string HPSAKey
        {
            get { return @"SOFTWARE\" + SharedCommon.Set64BitPath + @"Velvito-Calmelix\HPActiveSupport"; }
        }

        private static string DevicesKey
        {
            get { return HPSAKey + @"\Devices"; }
        }

        public string HpsaVersion { get { return Read(Registry.LocalMachine, HPSAKey, "Version"); } }
        public string HpsaUpdateMode { get { return Read(Registry.LocalMachine, HPSAKey, "UpdateMode"); } }
        public string HpsaLastRun { get { return Read(Registry.LocalMachine, HPSAKey, "LastRun"); } }
        public string HpsaUpdateNb { get { return Read(Registry.LocalMachine, HPSAKey, "UpdateNb"); } }

        /// <summary>The UI language, such as en-US.</summary>
        public string LC { get { return SupportAssistantCommon.UILanguage; } }

        /// <summary>The user's two-letter location, else the UI language's country.</summary>
        public string CC
        {
            get
            {
                string location = SharedCommon.UserLocation;
                return location.Length == 2 ? location : LC.Substring(LC.Length - 2);
            }
        }

        /// <summary>Installed memory in GB.</summary>
        public string Memory
        {
            get
            {
                try
                {
                    string line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
                    long kb = long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                    return Math.Round(kb / 1048576.0).ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string OS { get { return Environment.OSVersion.VersionString; } }

        public string OSUpdateMode { get { return Read(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "AUOptions"); } }

        public string UAC { get { return Read(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA"); } }

        public string WifiStatus
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up) ? "On" : "Off";
            }
        }

        /// <summary>Link quality of the first wireless interface (/proc/net/wireless), else empty.</summary>
        public string WifiStrength
        {
            get
            {
                try
                {
                    string line = File.ReadLines("/proc/net/wireless").Skip(2).FirstOrDefault();
                    return line == null ? string.Empty : line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2].TrimEnd('.');
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string BluetoothStatus
        {
            get { return Directory.Exists("/sys/class/bluetooth") && Directory.EnumerateFileSystemEntries("/sys/class/bluetooth").Any() ? "On" : "Off"; }
        }

        /// <summary>Used share of the system drive in percent.</summary>
        public string HDUsage
        {
            get
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetTempPath()));
                return (100 - drive.TotalFreeSpace * 100 / drive.TotalSize).ToString();
            }
        }

        public string HDSmartStatus { get { return Read(Registry.LocalMachine, DevicesKey, "HDSmartStatus"); } }
        public string RcvrMedia { get { return Read(Registry.LocalMachine, DevicesKey, "RcvrMedia"); } }
        public string RcvrPart { get { return Read(Registry.LocalMachine, DevicesKey, "RcvrPart"); } }

        public string GetAlldiags()
        {
            return Read(Registry.LocalMachine, DevicesKey, "Diags");
        }

        public string GetLocalPCSn()
        {
            return Read(Registry.LocalMachine, DevicesKey, "SerialNumber");
        }

        public string GetProductLineCode(string serialNumber)
        {
            string productLine = GetValue("ProductLine", serialNumber);
            return productLine.Length > 2 ? productLine.Substring(productLine.Length - 2) : productLine;
        }

        public string GetProductNumber(string serialNumber) { return GetValue("ProductNumber", serialNumber); }
        public string GetProductName(string serialNumber) { return GetValue("ProductName", serialNumber); }
        public string GetProductNameOID(string serialNumber) { return GetValue("ProductNameOID", serialNumber); }
        public string GetWSD(string serialNumber) { return GetValue("WSD", serialNumber); }
        public string GetUUID(string serialNumber) { return GetValue("UUID", serialNumber); }

        /// <summary>Value name of the device's key: the host PC's for its own or no serial number, else the device's.</summary>
        public string GetValue(string name, string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == GetLocalPCSn())
            {
                return Read(Registry.LocalMachine, DevicesKey, name);
            }
            string value = Read(Registry.LocalMachine, DevicesKey + @"\" + serialNumber, name);
            return value.Length > 0 ? value : Read(Registry.CurrentUser, @"SOFTWARE\Velvito-Calmelix\HPSF\Devices\" + serialNumber, name);
        }

        private static string Read(RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key == null ? string.Empty : Convert.ToString(key.GetValue(name, string.Empty));
            }
        }
    }
}
