// Stand-ins for the support framework's security helpers:
// - WinTrust: the file's Authenticode signer certificate must name the maker;
// - SecurityCenter and McAfeeAPI: Windows Security Center's and McAfee's view of the antivirus products,
//   read from the registry where Windows records them (HKLM\SOFTWARE\Microsoft\Security Center\Provider\Av\<id>:
//   DISPLAYNAME, STATE as Windows' productState, and for McAfee SubscriptionExpiry as yyyyMMdd).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Security
{
    public static class WinTrust
    {
        private static readonly string[] Makers = { "hp inc", "velvito-packard", "velvito packard" };

        public static bool VerifyHPSignature(string path)
        {
            try
            {
                string subject = X509Certificate.CreateFromSignedFile(path).Subject.ToLowerInvariant();
                return Makers.Any(maker => subject.Contains(maker));
            }
            catch
            {
                return false;
            }
        }
    }

    public static class SecurityCenter
    {
        internal const string AvKey = @"SOFTWARE\Microsoft\Security Center\Provider\Av";

        /// <summary>ANTIVIRUS: GOOD when a product is on and up to date, else POOR; nothing without Security Center.</summary>
        public static Dictionary<string, string> GetComputerStatus()
        {
            var status = new Dictionary<string, string>();
            using (RegistryKey av = Registry.LocalMachine.OpenSubKey(AvKey))
            {
                if (av != null)
                {
                    bool good = new McAfeeAPI().GetAVProducts().Any(p => p.Status == McAfeeAPI.AVStatus.On && p.UpToDate);
                    status["ANTIVIRUS"] = good ? "WSC_SECURITY_PROVIDER_HEALTH_GOOD" : "WSC_SECURITY_PROVIDER_HEALTH_POOR";
                }
            }
            return status;
        }
    }

    public class McAfeeAPI
    {
        public enum AVStatus { Off, On }

        public class McAfeeStatusInfo
        {
            public bool IsActive { get; set; }
            public int DaysLeft { get; set; }
            public int DaysSinceExpiry { get; set; }
        }

        public class AVProduct
        {
            public string Name { get; set; }
            public AVStatus Status { get; set; }
            public bool UpToDate { get; set; }
            public McAfeeStatusInfo McAfeeStatus { get; set; }
        }

        public AVProduct[] GetAVProducts()
        {
            var products = new List<AVProduct>();
            using (RegistryKey av = Registry.LocalMachine.OpenSubKey(SecurityCenter.AvKey))
            {
                if (av == null)
                {
                    return products.ToArray();
                }
                foreach (string id in av.GetSubKeyNames())
                {
                    using (RegistryKey key = av.OpenSubKey(id))
                    {
                        int state = Convert.ToInt32(key.GetValue("STATE", 0));
                        var product = new AVProduct
                        {
                            Name = Convert.ToString(key.GetValue("DISPLAYNAME", id)),
                            Status = (state & 0x1000) != 0 ? AVStatus.On : AVStatus.Off,
                            UpToDate = (state & 0x10) == 0
                        };
                        string expiry = Convert.ToString(key.GetValue("SubscriptionExpiry", ""));
                        DateTime expiryDate;
                        if (product.Name.IndexOf("mcafee", StringComparison.OrdinalIgnoreCase) >= 0
                            && DateTime.TryParseExact(expiry, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiryDate))
                        {
                            int days = (expiryDate - DateTime.Today).Days;
                            product.McAfeeStatus = new McAfeeStatusInfo
                            {
                                IsActive = product.Status == AVStatus.On && days > 0,
                                DaysLeft = Math.Max(days, 0),
                                DaysSinceExpiry = Math.Max(-days, 0)
                            };
                        }
                        products.Add(product);
                    }
                }
            }
            return products.ToArray();
        }
    }
}
