using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace LordaRix.Security
{
    static class Validation
    {
        /// <summary>
        /// True when the file carries an Authenticode signature of the file as it is, intact, from a trusted and valid
        /// certificate whose name begins with the signer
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

                // the signature (its signer, chain and dates), then the digest it signs: all the file but its checksum, its security entry and the signature
                byte[] image = File.ReadAllBytes(path);
                // The dword at 0x3C is the PE header offset; 4 bytes of signature plus the 20-byte
                // COFF header reach the optional header.
                int optionalHeader = BitConverter.ToInt32(image, 0x3C) + 24;
                int checksum = optionalHeader + 64;
                // Magic 0x20B marks PE32+, whose wider fields move the certificate directory entry
                // from 128 to 144.
                int securityEntry = optionalHeader + (BitConverter.ToUInt16(image, optionalHeader) == 0x20B ? 144 : 128);
                int table = BitConverter.ToInt32(image, securityEntry);
                SignedCms signature = new SignedCms();
                // The first 8 bytes are the WIN_CERTIFICATE header (length, revision, type), and
                // the length counts them.
                signature.Decode(image.Skip(table + 8).Take(BitConverter.ToInt32(image, table) - 8).ToArray());
                signature.CheckSignature(false);
                HashAlgorithm hash = HashAlgorithm.Create(signature.SignerInfos[0].DigestAlgorithm.FriendlyName);
                hash.TransformBlock(image, 0, checksum, null, 0);
                hash.TransformBlock(image, checksum + 4, securityEntry - checksum - 4, null, 0);
                hash.TransformFinalBlock(image, securityEntry + 8, table - securityEntry - 8);
                byte[] content = signature.ContentInfo.Content;
                // The signed content ends with the file digest, so only its last hash-length bytes
                // are compared.
                if (!content.Skip(content.Length - hash.Hash.Length).SequenceEqual(hash.Hash))
                {
                    return false;
                }
                // The name match is case-insensitive and on the prefix only.
                return new X509Certificate2(certificate).GetNameInfo(X509NameType.SimpleName, false).ToLowerInvariant().StartsWith(signer.ToLowerInvariant());
            }
            catch
            {
                return false;
            }
        }
    }
}
