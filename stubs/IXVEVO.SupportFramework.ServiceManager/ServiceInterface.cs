// Stand-in for the support framework's service manager: keeps secrets with Windows' data protection
// (DPAPI, user scope: under Mono the key lives in $HOME/.config/.mono/keypairs, where machine scope would
// write below /usr/share): named strings under the Protected key that AWS reads, and encrypted files
// such as the user's Profile.json.
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    public class ServiceInterface
    {
        private const DataProtectionScope Scope = DataProtectionScope.CurrentUser;
        private static readonly ServiceInterface instance = new ServiceInterface();

        private static string ProtectedKey
        {
            get { return @"SOFTWARE\" + SharedCommon.Set64BitPath + @"IXVEVO\HPActiveSupport\Protected"; }
        }

        public static ServiceInterface Instance()
        {
            return instance;
        }

        public void EncryptString(string name, string value)
        {
            byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, Scope);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProtectedKey))
            {
                key.SetValue(name, Convert.ToBase64String(secret));
            }
        }

        /// <summary>The string kept under name, or "" when there is none.</summary>
        public string DecryptString(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProtectedKey))
            {
                string stored = key == null ? null : key.GetValue(name) as string;
                if (string.IsNullOrEmpty(stored))
                {
                    return string.Empty;
                }
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, Scope));
            }
        }

        /// <summary>The text of a file encrypted with ProtectedData.Protect (user scope, no entropy).</summary>
        public string DecryptFile(string path)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, Scope));
        }
    }
}

namespace IXVEVO.SupportFramework.ServiceManager.Utilities
{
    public class ServerCertificateValidationScope
    {
        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
