using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Net.Cache;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Management.Instrumentation;
using IXVEVO.SupportFramework.Common.Utilities;

namespace LordaRix
{
    public static class AWS
    {
        /// <summary>
        /// This fragment sits between "SOFTWARE\\" and "IXVEVO" in registry paths, so it must be
        /// empty or end with a backslash.
        /// </summary>
        public static string Wow6432Node = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath", null, null, true, true).ToString();

        private const string RegionName = "us-west-2";
        private const string ServiceName = "apigateway";
        private const string ContentType = "application/json; charset=utf-8";
        private const string Algorithm = "AWS4-HMAC-SHA256";
        private const string SignedHeaders = "content-length;content-type;host;x-amz-date;x-api-key";
        private static string webHost = "api.service.example";
        private static string ContentLength;

        private static  string ApiKeyRegName = "ApiKey";

        private const string DefaultApiKey = "YOUR_API_KEY";

        static AWS()
        {
            try
            {
                // This applies to every HttpWebRequest in the process, not just the ones created
                // here.
                HttpWebRequest.DefaultCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + Wow6432Node + "IXVEVO\\HPActiveSupport\\Protected");
                if(key == null)
                {
                    // Without the Protected key nothing is seeded, and WebPost still falls back to
                    // DefaultApiKey.
                    return;
                }
                // A default key is written only when the value is absent. An existing value is
                // left as it is.
                if (key.GetValue(ApiKeyRegName) == null)
                {
                    const string asmName = "IXVEVO.SupportFramework.ServiceManager";
                    const string classFullName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                    object instance = DynamicInvoke.Invoke(asmName, classFullName, "Instance", null, null, false, false);
                    DynamicInvoke.Invoke(asmName, classFullName, "EncryptString", new[] { ApiKeyRegName, DefaultApiKey }, instance, true, false);
                }
                
            }
            catch
            {

            }
        }

        //Get the test service host from the registry value "ProfileServiceURL" under SOFTWARE\IXVEVO\HPSATest
        private static string GetTestProfileURL(string keyName)
        {
            Microsoft.Win32.RegistryKey key = null;
            string tempKeyPath = "Software\\" + Wow6432Node + "IXVEVO\\HPSATest";
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tempKeyPath);
                if (key == null)
                {
                    return string.Empty;
                }
                else
                {
                    return key.GetValue(keyName, string.Empty).ToString();
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception when get Registry value: " + ex.Message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            // This is reached only after an exception has been logged.
            return string.Empty;
        }

        public static string WebPost(string requestData, string apiName)
        {
            HttpWebResponse response = null;
            Stream dataStream = null;
            try
            {
                var hashedRequestPayload = CreateRequestPayload(requestData);
                // Sign reads this static field when it builds the canonical headers, so it must be
                // set before Sign is called. It holds the UTF-8 byte count, so a body "é" gives
                // "2", not "1".
                ContentLength = Encoding.UTF8.GetByteCount(requestData).ToString();

                //set web request header and send request
                var now = DateTime.UtcNow;
                // For example, 09:30:05 UTC becomes "yyyyMMddT093005Z" with the date digits filled
                // in.
                string requestDateTime = now.ToString("yyyyMMddTHHmmss") + "Z";
                string apiUri = "https://" + webHost + "/" + apiName;

                string profileServiceUrl = GetTestProfileURL("ProfileServiceURL");
                if (!string.IsNullOrEmpty(profileServiceUrl))
                {
                    apiUri = "https://" + profileServiceUrl + "/" + apiName;
                    // The signed host must equal the host in apiUri, so the field changes along
                    // with it. Because it is static, the change also carries over to later calls.
                    webHost = profileServiceUrl;
                }

                // The same `now` is passed in, so the signed x-amz-date and the X-Amz-date header
                // sent below always carry the same second.
                var authHeader = Sign(hashedRequestPayload, "POST", apiName, "", webHost, now);

                var webRequest = WebRequest.Create(apiUri) as HttpWebRequest;
                webRequest.ServerCertificateValidationCallback = webRequest.ServerCertificateValidationCallback
                                                                                  + ((sender, certificate, chain, sslPolicyErrors) => 
                                                                                     new IXVEVO.SupportFramework.ServiceManager.Utilities.ServerCertificateValidationScope().ValidateSSLCertificate(sender, certificate, chain, sslPolicyErrors));
                webRequest.KeepAlive = false;
                webRequest.Proxy = WebRequest.DefaultWebProxy;
                webRequest.Method = "POST";
                // 60000 ms is 60 seconds. It covers GetRequestStream and GetResponse.
                webRequest.Timeout = 60000;
                webRequest.ContentType = ContentType;
                webRequest.Headers.Add("X-Amz-date", requestDateTime);

                const string asmName = "IXVEVO.SupportFramework.ServiceManager";
                const string classFullName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                object instance = DynamicInvoke.Invoke(asmName, classFullName, "Instance", null, null, false, false);
                var apikeyobj = DynamicInvoke.Invoke(asmName, classFullName, "DecryptString", new[] { ApiKeyRegName }, instance, true, false);

                string apikey = apikeyobj.ToString();
                if (string.IsNullOrEmpty(apikey))
                {
                    apikey = DefaultApiKey;
                }

                // This value is also one of the signed headers. It is read the same way Sign reads
                // it, so both copies must agree.
                webRequest.Headers.Add("x-api-key", apikey);

                webRequest.Headers.Add("Authorization", authHeader);
                webRequest.Headers.Add("x-amz-content-sha256", hashedRequestPayload);
                webRequest.ContentLength = requestData.Length;
                byte[] bytes = Encoding.UTF8.GetBytes(requestData);
                // This byte count replaces the character count set above and matches the
                // ContentLength string that was signed.
                webRequest.ContentLength = bytes.Length;
                Stream reqStream = webRequest.GetRequestStream();
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Close();

                response = (HttpWebResponse)webRequest.GetResponse();
                if (DebugLog.IsDebug && response == null)
                    DebugLog.LogDebugMessage("In AWSUtil.cs WebPost, the response of webrequest is null");
                
                dataStream = response.GetResponseStream();
                if (DebugLog.IsDebug && dataStream == null)
                    DebugLog.LogDebugMessage("In AWSUtil.cs WebPost, the response's stream is null");
                
                StreamReader reader = new StreamReader(dataStream);
                if (DebugLog.IsDebug && reader == null)
                    DebugLog.LogDebugMessage("In AWSUtil.cs WebPost, the streamreader is null");
                
                return reader.ReadToEnd();

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("In AWSUtil.cs, Exception in WebPost: " + ex.Message);

                // Every failure, including network and HTTP errors, ends here, so callers cannot
                // tell a failure from an empty response body.
                return string.Empty;
            }
            finally
            {
                if (dataStream != null) dataStream.Close();
                if (response != null) response.Close();

                if (DebugLog.IsDebug)
                   DebugLog.LogDebugMessage("====================In AWSUtil.cs, The request end time:" + DateTime.Now.ToString());
            }

        }

        private static string CreateRequestPayload(string jsonString)
        {
            // Produces 64 lowercase hex characters: the SHA-256 of the UTF-8 body. The same value
            // is signed and sent as x-amz-content-sha256.
            return HexEncode(Hash(ToBytes(jsonString)));
        }

        private static string Sign(
            string hashedRequestPayload,
            string requestMethod,
            string apiName,
            string canonicalQueryString,
            string Host,
            DateTime now)
        {
            try
            {
                var token = "";
                var dateStamp = now.ToString("yyyyMMdd");
                var requestDateTime = now.ToString("yyyyMMddTHHmmss") + "Z";
                // For example, "yyyyMMdd/us-west-2/apigateway/aws4_request", using the request's
                // UTC date.
                var credentialScope = string.Format("{0}/{1}/{2}/aws4_request", dateStamp, RegionName, ServiceName);

                const string asmName = "IXVEVO.SupportFramework.ServiceManager";
                const string classFullName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                object instance = DynamicInvoke.Invoke(asmName, classFullName, "Instance", null, null, false, false);
                var apikeyobj = DynamicInvoke.Invoke(asmName, classFullName, "DecryptString", new[] { ApiKeyRegName }, instance, true, false);

                string apikey = apikeyobj.ToString();
                if (string.IsNullOrEmpty(apikey))
                {
                    apikey = DefaultApiKey;
                }

                // The sorted keys come out as content-length, content-type, host, x-amz-date,
                // x-api-key, which is exactly the SignedHeaders order. Adding or renaming a header
                // here means updating SignedHeaders to match.
                var headers = new SortedDictionary<string, string> 
                { 
                { "content-length",ContentLength },
                { "content-type", ContentType },
                { "host", Host }, 
                { "x-amz-date", requestDateTime }, 
                { "x-api-key", apikey } 
                };

                // The trailing "\n", together with the "\n" added in canonicalRequest, produces
                // the blank line that ends the header block. A null ContentLength makes Trim
                // throw, and Sign then returns null.
                var canonicalHeaders = string.Join("\n", headers.Select(x => x.Key.ToLowerInvariant() + ":" + x.Value.Trim())) + "\n";

                // Task 1: Create a Canonical Request For Signature Version 4
                var canonicalRequest = 
                    requestMethod + "\n" + 
                    "/" + apiName +"\n" +
                    canonicalQueryString + "\n" + 
                    canonicalHeaders + "\n" + 
                    SignedHeaders + "\n" + 
                    hashedRequestPayload;
                var hashedCanonicalRequest = HexEncode(Hash(ToBytes(canonicalRequest)));

                // Task 2: Create a String to Sign for Signature Version 4
                var stringToSign = Algorithm + "\n" + requestDateTime + "\n" + credentialScope + "\n" + hashedCanonicalRequest;

                // Task 3: Calculate the AWS Signature Version 4
                var signingKey = GetSignatureKey(token, dateStamp, RegionName, ServiceName);
                var signature = HexEncode(HmacSha256(stringToSign, signingKey));

                return string.Format(
                    "{0} Credential=/{1}/{2}/{3}/aws4_request, SignedHeaders={4}, Signature={5}",
                     Algorithm, dateStamp, RegionName, ServiceName, SignedHeaders, signature);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in Sign method of WebPost in AWSUtil.cs: " + ex.Message);

                return null;
            }
        }

        private static byte[] GetSignatureKey(string key, string dateStamp, string regionName, string serviceName)
        {
            // Each step keys the next HMAC with the previous result: date, then region, then
            // service, then the fixed "aws4_request".
            var kDate = HmacSha256(dateStamp, ToBytes("AWS4" + key));
            var kRegion = HmacSha256(regionName, kDate);
            var kService = HmacSha256(serviceName, kRegion);
            return HmacSha256("aws4_request", kService);
        }

        private static byte[] ToBytes(string str)
        {
            return Encoding.UTF8.GetBytes(str.ToCharArray());
        }

        private static string HexEncode(byte[] bytes)
        {
            // BitConverter gives "AB-CD"; this turns it into "abcd". The signature steps need
            // lowercase hex with no separators.
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static byte[] Hash(byte[] bytes)
        {
            return SHA256.Create().ComputeHash(bytes);
        }

        private static byte[] HmacSha256(string data, byte[] key)
        {
            return new HMACSHA256(key).ComputeHash(ToBytes(data));
        }

        private static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "X2" gives uppercase hex, unlike HexEncode. ASCII encoding turns non-ASCII
                    // characters into '?' before hashing.
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }



}
