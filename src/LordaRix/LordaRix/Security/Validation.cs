using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace LordaRix.Security
{
    static class Validation
    {
        /// <summary>
        /// True when the file carries an Authenticode signature whose signer certificate names the signer
        /// </summary>
        public static bool VerifyHPSignature(string path, string signer)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
                return certificate.Subject.ToLowerInvariant().Contains(signer.ToLowerInvariant());
            }
            catch
            {
                return false;
            }
        }
    }
}
