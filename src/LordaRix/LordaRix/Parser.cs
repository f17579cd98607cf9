/*
 * Turns the launcher's command-line or protocol-style arguments into shared static state and one
 * action string, then runs that action. ParseArguments finds flags, a search value and a serial
 * number, lowercases the first argument, cuts its scheme prefix and flag segments, and passes the
 * result to ActionDispatcher. Its cases start helper executables after a signature check, run
 * diagnostics tests and rebuild Events.json from the event log, record battery capacity, set
 * registry flags, or open pages. With the contact flag set, profile data and encoded PC state are
 * posted afterwards. Later methods read the static fields that ParseArguments fills.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Reflection;
using System.Text;
using System.Web;
using System.Diagnostics;
using System.Windows.Documents;
using System.Xml;
using System.Management;
using System.Linq;
using System.Globalization;
using Microsoft.Win32;
using IXVEVO.ProfileService.Models;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Common.SystemInformation;
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportAssistant.Engine.Utils;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Generic;

namespace LordaRix
{
    /// <summary>
    /// The static fields hold what ParseArguments found, so the static helpers and the web-post
    /// code can read it without parameters. The one instance field is filled during the same call
    /// and read only by ActionDispatcher, so a Parser has to go through ParseArguments before any
    /// dispatch.
    /// </summary>
    class Parser
    {
        /// <summary>
        /// Starts as the trimmed first argument with its original case. Each time a flag segment or
        /// an ampersand tail is cut from the action, it is replaced by the lowercased, shortened
        /// action. The callback branch of ActionDispatcher cuts four characters from it, and
        /// SendCIToSetStateData sends it as the cache context.
        /// </summary>
        internal static string context= string.Empty;
        /// <summary>
        /// Taken from the second argument when that is not one of the bare flags, or from a
        /// serialnumber= pair inside the first argument. In the second case it arrives lowercased,
        /// and its original spelling is restored when the same value was captured earlier. It feeds
        /// PCStateData lookups, registry paths and URL builders; an empty value means none was
        /// supplied.
        /// </summary>
        internal static string serialNumber = string.Empty;
        /// <summary>
        /// Lowercased search text with any run of single or double quotes removed from both ends;
        /// for example /Search="Wifi" gives wifi.
        /// </summary>
        public static string search = string.Empty;
        /// <summary>
        /// The exact &amp;search=&lt;value&gt; segment to cut from the action. It is set only when
        /// the search arrived in ampersand form, so the /Search= form never triggers that removal
        /// step.
        /// </summary>
        public static string replacedSearch = string.Empty;
        /// <summary>
        /// Set to true together with replacedSearch when the search came from an ampersand-joined
        /// argument; it stays false for the /Search= form.
        /// </summary>
        public static bool doNotneedencode = false;
        /// <summary>
        /// Each flag in this group becomes true when any argument contains its slash form or its
        /// name=true form, in any letter case. After parsing, the flags decide which extra segments
        /// are cut from the action and what is sent.
        /// </summary>
        public static bool IsSendingSerialNumber = false;
        /// <summary>
        /// Makes GetEncodedStateData and the chat case take the country from GetCCC instead of
        /// PCStateData.
        /// </summary>
        public static bool IsUsingCCC = false;
        /// <summary>
        /// In this file it only decides whether &amp;statedata=true is cut from the action string.
        /// </summary>
        public static bool IsSendStateData = false;
        /// <summary>
        /// When true, ParseArguments builds and posts contact information after the action has
        /// returned.
        /// </summary>
        public static bool IsSendingContactInfo = false;
        /// <summary>
        /// A new GUID per run, created only when the contact flag is seen; it becomes the SessionId
        /// of the posted cache record.
        /// </summary>
        public static string CiGuid = string.Empty;
        /// <summary>
        /// Serialized contact data from GetContactInfo. It is null when no profile or registration
        /// field was found and is sent as PIData.
        /// </summary>
        public static string ContactInfo = string.Empty;
        /// <summary>
        /// Two-letter country code that check_LC_CC picks from the user's Geo nation value. When
        /// the nation isn't in that method's table, it keeps its previous value, which is empty at
        /// start.
        /// </summary>
        private static string Location = string.Empty;
        
        /// <summary>
        /// Copied from Utilities.ErrorWindow while parsing. It decides whether the product-page,
        /// FAQ, online-guide and default cases use the helper classes or RegURL.
        /// </summary>
        bool isHPSA7;
        /// <summary>
        /// Reads a Country value from the support framework's machine registry key and returns it
        /// only when it is exactly two characters long. For example, a two-letter code is returned
        /// as it is, while a three-letter value, an empty value or a missing key gives an empty
        /// string.
        /// </summary>
        public static string GetCCC()
        {
            string Wow64 = string.Empty;
            // A pointer size of eight means a 64-bit process, which has to name the Wow6432Node
            // branch itself to reach the 32-bit registry view. A 32-bit process is redirected
            // there by Windows and so uses the plain path.
            if (IntPtr.Size == 8)
            {
                Wow64 = "Wow6432Node\\";
            }
            else
            {
                Wow64 = "";
            }

            // The key is opened once to test that it exists and again to read the value.
            if (Registry.LocalMachine.OpenSubKey("Software\\" + Wow64 + "HP\\HPActiveSupport\\HPSF") != null)
            {
                object objCountry = Registry.LocalMachine.OpenSubKey("Software\\" + Wow64 + "HP\\HPActiveSupport\\HPSF").GetValue("Country");
                // ToString is tested for empty as well as for length, so a value that is present
                // but blank falls through to the empty-string result.
                if (objCountry != null && !string.IsNullOrEmpty(objCountry.ToString()) && objCountry.ToString().Length == 2)
                {
                    return objCountry.ToString();
                }
            }

            return "";
        }
        
        /// <summary>
        /// Builds key=value pairs joined by ampersands from PCStateData, then URL-encodes the whole
        /// string once more so it can travel as a single value. For example, Memory=8&amp;LC=en
        /// becomes Memory%3d8%26LC%3den. Product names are encoded before joining as well, so they
        /// end up encoded twice: a space becomes + and then %2b. The device-specific values use
        /// Parser.serialNumber, so ParseArguments must have set it first.
        /// </summary>
        public static string GetEncodedStateData()
        {
            ContactTechnicalSupport.Model.PCStateData p = new ContactTechnicalSupport.Model.PCStateData();
            StringBuilder stbState = new StringBuilder();
            stbState.Append("HpsaVersion=" + p.HpsaVersion);
            stbState.Append("&HpsaUpdateMode=" + p.HpsaUpdateMode);
            stbState.Append("&HpsaLastRun=" + p.HpsaLastRun);
            stbState.Append("&HpsaUpdateNb=" + p.HpsaUpdateNb);
            // From here on, the product-line, number, name and OID lookups describe the device
            // given by serialNumber, which may differ from the PC running the launcher.
            stbState.Append("&PL=" + p.GetProductLineCode(Parser.serialNumber));
            stbState.Append("&Memory=" + p.Memory);
            stbState.Append("&ProductNumber=" + p.GetProductNumber(Parser.serialNumber));
            stbState.Append("&ProductName=" + HttpUtility.UrlEncode(p.GetProductName(Parser.serialNumber)));
            stbState.Append("&ProductNameOID=" + p.GetProductNameOID(Parser.serialNumber));


            // The HostPC_ keys are added only when a serial number was supplied and it differs
            // from the local PC's serial. The comparison is an ordinal, case-sensitive string
            // test. The same lookups are then called with an empty string to fill these keys.
            if (!string.IsNullOrEmpty(Parser.serialNumber) && Parser.serialNumber != p.GetLocalPCSn())
            {
                stbState.Append("&HostPC_PL=" + p.GetProductLineCode(""));
                stbState.Append("&HostPC_Pn=" + p.GetProductNumber(""));
                stbState.Append("&HostPC_Pname=" + HttpUtility.UrlEncode(p.GetProductName("")));
                stbState.Append("&HostPC_OID=" + p.GetProductNameOID(""));
            }
            stbState.Append("&LC="+ p.LC);
            // With the UseCCC flag, the country comes from the registry through GetCCC and can be
            // empty. Otherwise it comes from PCStateData.CC.
            if (IsUsingCCC)
            {
                stbState.Append("&CC=" + GetCCC());
            }
            else
            {
                stbState.Append("&CC=" + p.CC);
            }
            // The WSD, WED and CED values are looked up for the same target serial number as the
            // product fields.
            stbState.Append("&WSD=" + p.GetWSD(Parser.serialNumber));
            stbState.Append("&WED=" + p.GetValue("WED", Parser.serialNumber));
            stbState.Append("&CED=" + p.GetValue("CED", Parser.serialNumber));
            stbState.Append("&OS=" + p.OS);
            stbState.Append("&OSUpdateMode=" + p.OSUpdateMode);
            stbState.Append("&UAC=" + p.UAC);
            stbState.Append("&WifiStatus=" + p.WifiStatus);
            stbState.Append("&WifiStrength=" + p.WifiStrength);
            stbState.Append("&BluetoothStatus=" + p.BluetoothStatus);
            stbState.Append("&HDUsage=" + p.HDUsage);
            stbState.Append("&HDSmartStatus=" + p.HDSmartStatus);
            stbState.Append("&RcvrMedia=" + p.RcvrMedia);
            stbState.Append("&RcvrPart=" + p.RcvrPart);
            stbState.Append("&diags=" + p.GetAlldiags());
            string ret = stbState.ToString();
            // Logged before the final encoding, so the debug log shows readable pairs.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(ret, DebugLog.IndentType.None); 
            }

            if (!string.IsNullOrEmpty(ret))
            {
                // This second encoding turns & into %26 and = into %3d, so the receiver gets the
                // whole block as one opaque value.
                ret = HttpUtility.UrlEncode(ret);
            }
            
            return ret;
        }

        /// <summary>
        /// Entry point. It parses the arguments into the static fields, runs the chosen action and,
        /// when asked, posts contact data. Nothing beyond logging happens when there are no
        /// arguments or the first one is empty. Each flag is found in its own pass over all
        /// arguments, which stops at the first match, before the first argument is normalized into
        /// the action string. Any exception is logged when debugging is on and otherwise dropped,
        /// so a malformed argument ends the run silently.
        /// </summary>
        public void ParseArguments(string[] args)
        {
            try
            {
                // Enables TLS 1.0, 1.1 and 1.2 for every later web request in the process,
                // including the state-data post. If setting it throws, the empty catch lets
                // parsing continue with the default protocols.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch { }
            // Has to run before any DebugLog.IsDebug check, and every logging branch below depends
            // on that check.
            DebugLog.Init("LordaRix", false, false);
            if (DebugLog.IsDebug)
            {
                StringBuilder argsAsdebugInfo = new StringBuilder();
                for (int index = 0; index < args.Length; index++)
                {
                    // Arguments are joined with spaces only for this log line, so any quoting is
                    // lost in the log.
                    argsAsdebugInfo.Append(args[index] + " ");
                }
                DebugLog.LogDebugMessage("args passed in LordaRix is like following:" + argsAsdebugInfo.ToString(), DebugLog.IndentType.None);
            }

            try
            {
                if (args.Length > 0 && !String.IsNullOrEmpty(args[0]))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        // This is a case-insensitive substring match. Substring(8) drops the eight
                        // characters of the /search= prefix, so the argument is expected to begin
                        // with it. For example, /Search='Wifi Issue' becomes wifi issue after
                        // lowercasing and quote stripping. The loop stops at the first argument
                        // that holds either search form.
                        if (arg.ToLowerInvariant().Contains("/Search=".ToLowerInvariant()))
                        {
                            search = arg.ToLowerInvariant().Substring(8);
                            // Quotes are removed one at a time from each end, and both kinds can
                            // mix; for example "'x'" becomes x. An argument made only of quotes
                            // ends as an empty string, which stops both loops.
                            while (search.StartsWith("\"") || search.StartsWith("\'"))
                            {
                                search = search.Substring(1);
                            }
                            while (search.EndsWith("\"") || search.EndsWith("\'"))
                            {
                                search = search.Substring(0, search.Length - 1);
                            }
                            
                            break;
                        }
                        else if (arg.ToLowerInvariant().Contains("&Search=".ToLowerInvariant()))
                        {
                            // Ampersand form, as inside a single protocol argument. The lowercased
                            // argument is split, and the first piece that starts with search=
                            // supplies the value. For example, <prefix>hubchat&search=wifi gives
                            // search wifi and replacedSearch &search=wifi, which is later cut out
                            // of the action.
                            string[] splitargs = arg.ToLowerInvariant().Split('&');
                            if (splitargs != null && splitargs.Length >0)
                            {
                                foreach (string item in splitargs)
                                {
                                    // StartsWith is tested on the lowercased piece, so a piece
                                    // such as SEARCH=x matches, while a piece that only contains
                                    // search= after other text does not.
                                    if (item.StartsWith("search="))
                                    {
                                        search = item.Substring(7);
                                        while (search.StartsWith("\"") || search.StartsWith("\'"))
                                        {
                                            search = search.Substring(1);
                                        }
                                        while (search.EndsWith("\"") || search.EndsWith("\'"))
                                        {
                                            search = search.Substring(0, search.Length - 1);
                                        }
                                        replacedSearch = "&search=" + search;
                                        doNotneedencode = true;
                                        break;
                                    }
                                }
                            }

                            // The outer loop also stops here, so arguments after the first one
                            // holding an ampersand search are not examined, even when none of its
                            // pieces started with search=.
                            break;
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The search value is:" + search, DebugLog.IndentType.None);
                    }

                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        // These are substring tests, so the flag is found whether it is passed as
                        // a separate /UseCCC argument or as &UseCCC=true inside the protocol
                        // argument.
                        if (arg.ToLowerInvariant().Contains("/UseCCC".ToLowerInvariant())
                            || arg.ToLowerInvariant().Contains("UseCCC=true".ToLowerInvariant()))
                        {
                            IsUsingCCC = true;
                            break;
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The UseCCC value is:" + IsUsingCCC.ToString(), DebugLog.IndentType.None);
                    }

                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        // Same pattern for the state-data flag. Its only effect in this file is
                        // the later removal of &statedata=true from the action.
                        if (arg.ToLowerInvariant().Contains("/StateData".ToLowerInvariant())
                            || arg.ToLowerInvariant().Contains("StateData=true".ToLowerInvariant()))
                        {
                            IsSendStateData = true;
                            break;
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The StateData value is:" + IsSendStateData.ToString(), DebugLog.IndentType.None);
                    }

                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        // Any argument that contains /sn or sn=true, in any letter case, sets this
                        // flag.
                        if (arg.ToLowerInvariant().Contains("/Sn".ToLowerInvariant())
                           || arg.ToLowerInvariant().Contains("Sn=true".ToLowerInvariant()))
                        {
                            IsSendingSerialNumber = true;
                            break;
                        }
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The Sn value is:" + IsSendingSerialNumber.ToString(), DebugLog.IndentType.None);
                    }
                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        // Finding the contact flag also creates the session GUID that is used when
                        // the contact record is posted.
                        if (arg.ToLowerInvariant().Contains("/Ci".ToLowerInvariant())
                           || arg.ToLowerInvariant().Contains("Ci=true".ToLowerInvariant()))
                        {
                            IsSendingContactInfo = true;
                            CiGuid = Guid.NewGuid().ToString();
                            break;
                        }
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The Ci value is:" + IsSendingContactInfo.ToString(), DebugLog.IndentType.None);
                    }
                    // The trimmed first argument is kept with its original case as the starting
                    // context. The normalized action is built separately from a lowercased copy.
                    if (args[0] != null && !string.IsNullOrEmpty(args[0].Trim()))
                    {
                        context = args[0].Trim();
                    }
                    // A second argument becomes the serial number, with its case kept, unless
                    // after trimming and lowercasing it equals one of the four bare slash flags or
                    // starts with /search=.
                    if ((args.Length > 1) && args[1] != null && !string.IsNullOrEmpty(args[1].Trim()) && args[1].Trim().ToLowerInvariant() != "/UseCCC".ToLowerInvariant() && args[1].Trim().ToLowerInvariant() != "/StateData".ToLowerInvariant() && args[1].Trim().ToLowerInvariant() != "/Sn".ToLowerInvariant() && args[1].Trim().ToLowerInvariant() != "/Ci".ToLowerInvariant() && !args[1].Trim().ToLowerInvariant().StartsWith("/Search=".ToLowerInvariant()))
                    {
                        serialNumber = args[1].Trim();
                    }

                    // Runs only for a single protocol argument that contains ampersands. It
                    // captures the serialnumber= value in its original case, because the action
                    // string is lowercased. A trailing slash is dropped, so SerialNumber=AbC123/
                    // gives AbC123; this matches the lowercased copy, whose trailing slash is also
                    // removed.
                    string serialNumberWithCase = string.Empty;
                    if (args.Length == 1 && args[0].Contains("&"))
                    {
                        string[] splitargs = args[0].Split('&');
                        foreach (string item in splitargs)
                        {
                            if (item.ToLowerInvariant().Contains("SerialNumber=".ToLowerInvariant()))
                            {
                                string[] temps = item.Split('=');
                                // The piece is split on every equals sign, so a value that
                                // contains = is cut at that sign, and an empty value is ignored.
                                if (temps.Length >= 2 && !string.IsNullOrEmpty(temps[1]))
                                {
                                    serialNumberWithCase = temps[1].Trim();

                                    if (serialNumberWithCase[serialNumberWithCase.Length - 1] == '/')
                                    {
                                        serialNumberWithCase = serialNumberWithCase.Substring(0, serialNumberWithCase.Length - 1);
                                    }

                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("The SerialNumberWithCase value is:" + serialNumberWithCase, DebugLog.IndentType.None);
                                    }
                                }
                            }
                        }
                    }

                    // The action string is built from a lowercased copy, so every case label and
                    // flag text compared below is lowercase. Only one trailing slash is removed.
                    string parameter = args[0].ToLowerInvariant();
                    if (parameter.EndsWith("/"))
                        parameter = parameter.Substring(0, parameter.Length - 1);

                    // The prefix is eleven characters long, and Substring(10) keeps its final
                    // slash, so <prefix>hubchat becomes /hubchat and matches the slash-led case
                    // labels. The cut assumes the prefix sits at the start of the argument, and
                    // nothing is cut when the argument is only the prefix.
                    string param1 = "LordaRix://".ToLowerInvariant();
                    if (parameter.Contains(param1))
                    {
                        int len1 = parameter.Length;
                        int len2 = param1.Length;
                        if (len1 > len2)
                            parameter = parameter.Substring(len2 - 1);
                    }

                    isHPSA7 = Utilities.ErrorWindow.isHPSA7;
                    // Each recognized flag segment is cut out of the action, and context is reset
                    // to the result, so /hubchat&useccc=true&sn=true ends as /hubchat. The search
                    // segment is removed only in its ampersand form, and only when replacedSearch
                    // appears exactly.
                    if (!string.IsNullOrEmpty(search) && !string.IsNullOrEmpty(replacedSearch) && parameter.IndexOf(replacedSearch) != -1)
                    {
                        parameter = parameter.Replace(replacedSearch, null).Trim();
                        context = parameter;
                    }

                    if (IsUsingCCC && parameter.IndexOf("&UseCCC=true".ToLowerInvariant()) != -1)
                    {
                        parameter = parameter.Replace("&UseCCC=true".ToLowerInvariant(), null).Trim();
                        context = parameter;
                    }

                    if (IsSendStateData && parameter.IndexOf("&StateData=true".ToLowerInvariant()) != -1)
                    {
                        parameter = parameter.Replace("&StateData=true".ToLowerInvariant(), null).Trim();
                        context = parameter;
                    }

                    if (IsSendingSerialNumber && parameter.IndexOf("&Sn=true".ToLowerInvariant()) != -1)
                    {
                        parameter = parameter.Replace("&Sn=true".ToLowerInvariant(), null).Trim();
                        context = parameter;
                    }
                    if (IsSendingContactInfo && parameter.IndexOf("&Ci=true".ToLowerInvariant()) != -1)
                    {
                        parameter = parameter.Replace("&Ci=true".ToLowerInvariant(), null).Trim();
                        context = parameter;
                    }

                    // Whatever ampersand tail remains is split off. The first piece becomes the
                    // action and the context, and any later serialnumber= pair sets serialNumber,
                    // with the last one winning. For example, /hubchat&serialnumber=abc123 gives
                    // the action /hubchat and the serial abc123. Splitting a string that contains
                    // an ampersand always yields at least two pieces, so the length test passes
                    // whenever this branch runs.
                    if (parameter.Contains("&"))
                    {
                        string[] variables = parameter.Split('&');
                        if (variables != null && variables.Length >= 2)
                        {
                            parameter = variables[0].Trim();
                            context = parameter;

                            for (int index = 1; index < variables.Length; index++)
                            {
                                if (variables[index].Contains("="))
                                {
                                    string[] pairs = variables[index].Split('=');

                                    // The key has to equal serialnumber after lowercasing. Extra
                                    // text in the key does not match here, although the
                                    // case-preserving capture above used a substring test.
                                    if (pairs != null && (pairs.Length >= 2) && pairs[0].ToLowerInvariant() == "serialnumber".ToLowerInvariant())
                                    {
                                        serialNumber = pairs[1];
                                    }
                                }
                            }
                        }
                    }

                    // The pair value arrived lowercased. When it matches the case-preserving
                    // capture case-insensitively, the original spelling is restored; for example
                    // abc123 becomes AbC123.
                    if (!string.IsNullOrEmpty(serialNumberWithCase) && serialNumber.ToLowerInvariant() == serialNumberWithCase.ToLowerInvariant())
                    {
                        serialNumber = serialNumberWithCase;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The parameter value is:" + parameter, DebugLog.IndentType.None);
                        DebugLog.LogDebugMessage("The context value is:" + context, DebugLog.IndentType.None);
                        DebugLog.LogDebugMessage("The serial number value is:" + serialNumber, DebugLog.IndentType.None);
                    }

                    // Runs synchronously, so the diagnostics cases can hold control here for up to
                    // ten minutes per test step. A return inside a case only leaves the
                    // dispatcher, so the contact post below still runs.
                    ActionDispatcher(parameter);

                    // The contact record is built only after the action, and it is posted even
                    // when GetContactInfo returned null or an empty string.
                    if (IsSendingContactInfo)
                    {
                        ContactInfo = GetContactInfo();

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In Parser of LordaRix, start to sending Contact information.", DebugLog.IndentType.None);
                        }
                        SendCIToSetStateData();
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when Parse the arguments in LordaRix " + e.ToString(), DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Merges contact fields from three sources in priority order. The decrypted per-user
        /// profile comes first. The registration object then fills only fields that are still
        /// empty, except phone and problem description. PCStateData supplies country and language
        /// last. Returns null when neither the profile nor the registration supplied any field,
        /// even if the PCStateData fallbacks were applied. Returns an empty string when an
        /// exception occurs after a field was set, and the serialized contact otherwise.
        /// </summary>
        private static string GetContactInfo()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Parser of LordaRix, enter GetContactInfo.", DebugLog.IndentType.None);
            }

            string ContactInfoResult = string.Empty;
            bool RetNul = true;

            Contact c = new Contact();

            try
            {
                GetProfileResponse profileInfo = null;
                // Profile errors are caught separately, so a missing or unreadable profile still
                // lets the registration data be used.
                try
                {
                    // The profile is read from the Profile.json file under the user's local
                    // application data. When that file is absent, the profile stage is skipped.
                    string targetfilepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + "HP" + "\\" + "HP Support Framework" + "\\" + "Profile" + "\\" + "Profile.json";

                    if (File.Exists(targetfilepath))
                    {
                        string dllName = "IXVEVO.SupportFramework.ServiceManager";
                        string nameSpaceAndClassName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";

                        // The service instance has to be fetched first, because DecryptFile is
                        // then invoked on that object. Its decrypted string is deserialized as the
                        // profile response.
                        object objInitCache = DynamicInvoke.Invoke(dllName, nameSpaceAndClassName, "Instance", null, null, false, false);

                        profileInfo = SerializeUtil.Deserialize<GetProfileResponse>((string)DynamicInvoke.Invoke(dllName, nameSpaceAndClassName, "DecryptFile", new string[] { targetfilepath }, objInitCache, true, false));

                        // Each profile field is copied only when it is non-empty, and each copy
                        // marks the result as non-null.
                        if (profileInfo != null && profileInfo.CustomerProfileObject != null)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("In launcher, GetContactInfo, profile info is not null", DebugLog.IndentType.None);
                            }

                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.FirstName))
                            {
                                c.FirstName = profileInfo.CustomerProfileObject.FirstName;
                                RetNul = false;
                            }

                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.LastName))
                            {
                                c.LastName = profileInfo.CustomerProfileObject.LastName;
                                RetNul = false;
                            }

                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.EmailAddress))
                            {
                                c.Email = profileInfo.CustomerProfileObject.EmailAddress;
                                RetNul = false;
                            }

                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.Country))
                            {
                                c.Country = profileInfo.CustomerProfileObject.Country;
                                RetNul = false;
                            }
                            
                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.Language))
                            {
                                c.Language = profileInfo.CustomerProfileObject.Language;
                                RetNul = false;
                            }

                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.City))
                            {
                                c.City = profileInfo.CustomerProfileObject.City;
                                RetNul = false;
                            }

                            // Stored codes are mapped to display text. Any code other than the
                            // four listed, including unknown ones, becomes Others.
                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.PrimaryUse))
                            {
                                string primaryUse = profileInfo.CustomerProfileObject.PrimaryUse;
                                if (primaryUse == "Item002")
                                {
                                    c.PrimaryUse = "Personal use";
                                }
                                else if (primaryUse == "Item003")
                                {
                                    c.PrimaryUse = "Home-based business";
                                }
                                else if (primaryUse == "Item005")
                                {
                                    c.PrimaryUse = "Business with 9 or fewer employees";
                                }
                                else if (primaryUse == "Item006")
                                {
                                    c.PrimaryUse = "Business with 10 or more employees";
                                }
                                else
                                {
                                    c.PrimaryUse = "Others";
                                }

                                RetNul = false;
                            }

                            if (!string.IsNullOrEmpty(profileInfo.CustomerProfileObject.CompanyName))
                            {
                                c.Company = profileInfo.CustomerProfileObject.CompanyName;
                                RetNul = false;
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in when try to get the profile information in Parser of LordaRix:" + Environment.NewLine + e.ToString(), DebugLog.IndentType.None);
                    }
                }

                // The engine library is located from the main application path reported by
                // reflection, and RegistrationInfo.Load is called on it as a static method. A null
                // result skips the whole registration stage.
                string registrationdll = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath", null, null, true, true).ToString() + @"\" + "IXVEVO.SupportAssistant.Engine.dll";
                string RegistrationClass = "IXVEVO.SupportAssistant.Engine.Contact.RegistrationInfo";
                object objRegistration = DynamicInvoke.Invoke(registrationdll, RegistrationClass, "Load", null, null, false, false);

                if (objRegistration != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In launcher, GetContactInfo, Registration info is not null", DebugLog.IndentType.None);
                    }

                    // Each property is looked up by name, and a missing property or a null value
                    // leaves the field as it is. First name, last name, email and country are
                    // taken only when the profile left them empty.
                    PropertyInfo firstNameProperty = objRegistration.GetType().GetProperty("FirstName");

                    if (string.IsNullOrEmpty(c.FirstName) && firstNameProperty != null && firstNameProperty.GetValue(objRegistration) != null)
                    {
                        c.FirstName = firstNameProperty.GetValue(objRegistration).ToString();
                        RetNul = false;
                    }

                    PropertyInfo lastNameProperty = objRegistration.GetType().GetProperty("LastName");

                    if (string.IsNullOrEmpty(c.LastName) && lastNameProperty != null && lastNameProperty.GetValue(objRegistration) != null)
                    {
                        c.LastName = lastNameProperty.GetValue(objRegistration).ToString();
                        RetNul = false;
                    }

                    PropertyInfo phoneProperty = objRegistration.GetType().GetProperty("Phone");

                    // Phone and problem description are never filled by the profile stage, so they
                    // are taken whenever the registration object has them.
                    if (phoneProperty != null && phoneProperty.GetValue(objRegistration) != null)
                    {
                        c.Phone = phoneProperty.GetValue(objRegistration).ToString();
                        RetNul = false;
                    }

                    PropertyInfo emailProperty = objRegistration.GetType().GetProperty("Email");

                    if (string.IsNullOrEmpty(c.Email) && emailProperty != null && emailProperty.GetValue(objRegistration) != null)
                    {
                        c.Email = emailProperty.GetValue(objRegistration).ToString();
                        RetNul = false;
                    }

                    PropertyInfo problemDescriptionProperty = objRegistration.GetType().GetProperty("ProblemDescription");
                    
                    if (problemDescriptionProperty != null && problemDescriptionProperty.GetValue(objRegistration) != null)
                    {
                        c.ProblemDescription = problemDescriptionProperty.GetValue(objRegistration).ToString();
                        RetNul = false;
                    }

                    PropertyInfo countryNameProperty = objRegistration.GetType().GetProperty("CountryName");

                    if (string.IsNullOrEmpty(c.Country) && countryNameProperty != null && countryNameProperty.GetValue(objRegistration) != null)
                    {
                        c.Country = countryNameProperty.GetValue(objRegistration).ToString();
                        RetNul = false;
                    }

                    //Finally, get language and cc information from PCStateData.
                }

                // A new PCStateData supplies the last fallbacks.
                ContactTechnicalSupport.Model.PCStateData p = new ContactTechnicalSupport.Model.PCStateData();

                // These fallbacks do not clear RetNul, so a contact that holds only these two
                // values is still reported as null.
                if (string.IsNullOrEmpty(c.Country))
                {
                    c.Country = p.CC;
                }

                if (string.IsNullOrEmpty(c.Language))
                {
                    // Takes the first two letters, so en-US gives en. A code shorter than two
                    // characters throws, which ends in the catch below with an empty or null
                    // result.
                    c.Language = p.LC.Substring(0, 2);
                }

                // Serialization happens only when no step above threw.
                ContactInfoResult = SerializeUtil.Serialize<Contact>(c);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In launcher, GetContactInfo Exception: " + e.ToString(), DebugLog.IndentType.None);
                }
            }


            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In launcher, GetContactInfo result: " + ContactInfoResult, DebugLog.IndentType.None);
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In launcher, RetNul is : " + RetNul.ToString(), DebugLog.IndentType.None);
            }
            // RetNul is checked after logging, so the log shows the serialized text even when null
            // is returned.
            if (RetNul)
                return null;

            return ContactInfoResult;
        }

        /// <summary>
        /// Builds one cache record with a fresh state-data snapshot and the contact JSON, posts it
        /// as a SetStateData request, and only logs the outcome. An empty FaultItemList is logged
        /// as success, and any faults have their details logged. Nothing is retried, and every
        /// exception is caught and logged.
        /// </summary>
        private static void SendCIToSetStateData()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Parser of LordaRix, enter SendCIToSetStateData.", DebugLog.IndentType.None);
            }

            try
            {
                CacheInterchange ch = new CacheInterchange();

                // SessionId is the GUID created when the contact flag was parsed. Progress starts
                // at 0, and TimeOut is set to 15.
                ch.SessionId = CiGuid;
                ch.Source = "LordaRix";
                ch.Context = context;
                ch.Progress = 0;
                ch.TimeOut = 15;
                // StateData holds the doubly encoded string. CountryCode below comes from
                // PCStateData.CC even when UseCCC made the state data use the registry country.
                ch.StateData = GetEncodedStateData();

                ContactTechnicalSupport.Model.PCStateData p = new ContactTechnicalSupport.Model.PCStateData();

                ch.UUID = p.GetUUID(serialNumber);
                ch.CountryCode = p.CC;
                ch.LanguageCode = p.LC.Substring(0, 2);
                ch.OperatingSystem = p.OS;
                ch.ProductNumber = p.GetProductNumber(serialNumber);
                ch.PL = p.GetProductLineCode(serialNumber);
                // Version is the launcher assembly's own version, not a value from PCStateData.
                ch.Version= Assembly.GetExecutingAssembly().GetName().Version.ToString();
                ch.Framework = "NoFramework";
                ch.Hpsa = p.HpsaVersion;
                ch.PIData = ContactInfo;

                SetCacheRequest request = new SetCacheRequest();
                request.CacheDetails = ch;

                // The request is serialized and posted under the operation name SetStateData. A
                // null or empty response is only logged.
                string response = AWS.WebPost(SerializeUtil.Serialize<SetCacheRequest>(request), "SetStateData");

                if (!string.IsNullOrEmpty(response))
                {
                    // A response that parses to null is logged separately from an empty response.
                    SetCacheResponse responseCollection = SerializeUtil.Deserialize<SetCacheResponse>(response);

                    if (responseCollection != null)
                    {
                        // Success is judged by an empty FaultItemList. For each fault, the debug
                        // message, status text and stack trace are logged.
                        if (responseCollection.FaultItemList.Count == 0)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("in launcher, SetStateData successfully", DebugLog.IndentType.None);
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("in launcher, SetStateData failed with fulowing error: ", DebugLog.IndentType.None);
                                StringBuilder faultinfo = new StringBuilder();
                                foreach (Fault f in responseCollection.FaultItemList)
                                {
                                    faultinfo.AppendLine(f.DebugMessage);
                                    faultinfo.AppendLine(f.StatusText);
                                    faultinfo.AppendLine(f.DebugStackTrace);
                                }
                                DebugLog.LogDebugMessage(faultinfo.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("in launcher, SetStateData's response is not null,but parsed as null", DebugLog.IndentType.None);
                        }
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("in launcher, SetStateData's response is null or empty", DebugLog.IndentType.None);
                    }
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when Send contact information To SetStateData webservice in LordaRix " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }
        /// <summary>
        /// Looks up one localized string. The translation file path is the main application path
        /// plus Resources\Translations\&lt;UILanguage&gt;\localize_&lt;Locale&gt;.xml, with the
        /// en-US file used when that one is missing. The key is used as an element name under
        /// LOCALIZATION, so launchPrinterHome_Title selects /LOCALIZATION/launchPrinterHome_Title.
        /// Returns the node's text, or an empty string when the file, the node or a reflection
        /// lookup fails.
        /// </summary>
        private string GetTranslation(string key)
        {
            string result = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities that the
            // file refers to.
            xmlDoc.XmlResolver = null;
            try
            {
                string fullpath = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath", null, null, true, true).ToString();
                string UILanguage = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "UILanguage", null, null, true, true).ToString();
                string Locale = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Locale", null, null, true, true).ToString();
                // UILanguage names the folder and Locale names the file, so the two can differ;
                // the fallback replaces both with en-US.
                string hpscuifilepath = fullpath + "Resources\\Translations\\" + UILanguage + "\\" + "localize_" + Locale + ".xml";
                if (!System.IO.File.Exists(hpscuifilepath))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Use the default one for en-US, since the " + hpscuifilepath + " does not exist", DebugLog.IndentType.None);
                    }
                    hpscuifilepath = fullpath + "Resources\\Translations\\en-US\\localize_en-US.xml";
                }

                if (System.IO.File.Exists(hpscuifilepath))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("load: " + hpscuifilepath, DebugLog.IndentType.None);
                    }
                    xmlDoc.Load(hpscuifilepath);
                    // Only the first matching element is read, and its InnerText includes the text
                    // of any child elements.
                    XmlNode info = xmlDoc.SelectSingleNode("/LOCALIZATION/" + key);
                    if (info != null)
                    {
                        result = info.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Get translation from configuration Exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts one program with a hidden window and blocks until it exits. For the protocol
        /// case, the file name is a URI opened through the shell and no arguments are set;
        /// otherwise the arguments go to the executable. The numbered debug lines show how far the
        /// start sequence got. Exceptions are logged, not thrown, so callers can't tell a failure
        /// from a finished run. Callers run this inside Task.Run with a ten-minute Wait, so they
        /// may move on while it is still waiting.
        /// </summary>
        private static void RunTestWithArguments(string argu, string fileName, bool isUWP = false)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Enter the RunTestWithArguments,fileName is: " + fileName + " isUWP is: " + isUWP.ToString(), DebugLog.IndentType.None);
            try
            {
                Process process = new Process();
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("1", DebugLog.IndentType.None);
                process.StartInfo.FileName = fileName;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("2", DebugLog.IndentType.None);
                if (isUWP)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("3", DebugLog.IndentType.None);
                    process.StartInfo.UseShellExecute = true;
                }
                else
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("4", DebugLog.IndentType.None);
                    process.StartInfo.Arguments = argu;
                }
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("5", DebugLog.IndentType.None);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("6", DebugLog.IndentType.None);
                process.Start();
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("7", DebugLog.IndentType.None);
                // Blocks the task thread until the program exits. Close then releases the Process
                // object's resources without affecting the program.
                process.WaitForExit();
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("8", DebugLog.IndentType.None);
                process.Close();
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("9", DebugLog.IndentType.None);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RunTestWithArguments: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
            if(DebugLog.IsDebug)
                DebugLog.LogDebugMessage("End the RunTestWithArguments", DebugLog.IndentType.None);
        }

        /// <summary>
        /// Reads the previous run's events. Carets are turned into commas before the JSON is
        /// deserialized. A null or empty input yields an empty list, while invalid JSON throws to
        /// the caller.
        /// </summary>
        private static IList<Event> GetPreviousEvents(string previousEvents)
        {
            IList<Event> events = new List<Event>();
            if (!string.IsNullOrEmpty(previousEvents))
            {
                previousEvents = previousEvents.Replace(@"^", ",");
                events = (SerializeUtil.Deserialize<BatteryHDDEvents>(previousEvents)).Events;
            }
            return events;
        }
        /// <summary>
        /// Turns diagnostics event-log records and the battery-check XML into a list of battery and
        /// storage health events, then rewrites Events.json. Only records created at or after
        /// dateTime are read; dateTime is the test start stamp, in the same form as the SystemTime
        /// attribute. Failing components produce new events and keep the other slot's previous
        /// event, and when nothing fails the previous events are re-emitted as healthy. All
        /// exceptions are logged and swallowed.
        /// </summary>
        private static void ParseCeementLogForTest(string dateTime)
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Enter the ParseCeementLog method", DebugLog.IndentType.None);
                string eventJsonFolderpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\HP\\HP Support Framework\\Devices";
                // Creates the Devices folder so that writing Events.json later can succeed on a
                // first run.
                if (!Directory.Exists(eventJsonFolderpath))
                {
                    Directory.CreateDirectory(eventJsonFolderpath);
                }

                string eventJsonfilepath = eventJsonFolderpath + "\\Events.json";
                IList<Event> eventList = new List<Event>();

                // The XPath filter selects one provider, event ID 134, and a SystemTime not
                // earlier than the given stamp, so only records from the test that just ran are
                // read.
                IEnumerable<EventRecord> ceementRecords = EventRecords.GetEventRecords("HP Diagnostics", "*[System/Provider/@Name=\"CEEment\"] and *[System/EventID=\"134\"] and *[System/TimeCreated/@SystemTime >='"+dateTime+"']");
                int ceementRecordCount = ceementRecords.Count();
                if (ceementRecordCount >= 0)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(string.Format("the event records count is {0}", ceementRecordCount), DebugLog.IndentType.None);
                    int diskCount = 0, batteryCount = 0;
                    IList<Dictionary<string, string>> batteryAttributes = new List<Dictionary<string, string>>();
                    IList<Dictionary<string, string>> hddAttributes = new List<Dictionary<string, string>>();
                    // Only records with a d5 attribute count as storage results. A d5 value of 52
                    // ends the method at once and leaves Events.json untouched.
                    foreach (EventRecord ceementRecord in ceementRecords)
                    {
                        Dictionary<string, string> attributes = EventRecords.GetCEEmentAttributes(ceementRecord);
                        if (attributes.Keys.Contains("d5"))
                        {
                            diskCount++;
                            hddAttributes.Add(attributes);
                            if (attributes["d5"] == "52")
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("hdd test cancel not run test", DebugLog.IndentType.None);
                                return;
                            }
                        }
                    }
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(string.Format("diskCount is:{0},batteryCount is:{1}", diskCount, batteryCount), DebugLog.IndentType.None);

                    //continue parse the event log
                    batteryAttributes = EventRecords.GetBCROutAttributes(Common.ProgramDataPath() + "\\Velvito-Packard\\HP Support Framework\\Logs\\Application\\BatteryCheck\\BCROut.xml");


                    //测试模式判定

                    RegistryKey hostPcKey = Registry.LocalMachine.OpenSubKey(Devices_HKLM, true);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("hostPcKey=" + (hostPcKey == null ? "null" : hostPcKey.ToString()), DebugLog.IndentType.None);
                    // Battery results come from the battery-check XML file rather than the event
                    // log. Everything from here on, including writing Events.json, happens only
                    // when the Devices key opens; otherwise the method ends without writing
                    // anything.
                    if (hostPcKey != null)
                    {
                        // Simulation mode: a SimulateEvent value of exactly True replaces both
                        // result lists with simulated attributes.
                        if ((string)hostPcKey.GetValue("SimulateEvent", "") == "True")
                        {
                            hddAttributes = EventRecords.GetSimulateCEEmentAttributes(false);
                            batteryAttributes = EventRecords.GetSimulateCEEmentAttributes(true);
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage(string.Format("enter into the simulate mode,hddcount is:{0},batterycount is:{1}", hddAttributes.Count, batteryAttributes.Count), DebugLog.IndentType.None);
                        }
                        string eventJson = string.Empty;
                        // The previous file is read before it is deleted, so its events can be
                        // carried over. A read failure leaves the text empty, which
                        // GetPreviousEvents turns into an empty list.
                        if (File.Exists(eventJsonfilepath))
                        {
                            try
                            {
                                using (StreamReader reader = new StreamReader(eventJsonfilepath))
                                {
                                    eventJson = reader.ReadToEnd();
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLog.LogDebugMessage("exception when try to read " + eventJsonfilepath + ", details: " + ex.ToString(), DebugLog.IndentType.None);
                            }
                        }
                        DebugLog.LogDebugMessage("previousEvents=" + eventJson, DebugLog.IndentType.None);
                        var lastEvents = GetPreviousEvents(eventJson);
                        //check battery value
                        var batteryResult = false;
                        // Counts batteries whose FailureID is not exactly OK. When this count is
                        // 2, no old event is carried over for the other slot.
                        var failedBatteryCount = batteryAttributes.Where(attribute => attribute["FailureID"] != "OK").Count();

                        foreach (var attribute in batteryAttributes)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("begin parse the batteryAttributes", DebugLog.IndentType.None);
                            }
                            string category = "Battery.Health";
                            var value = string.Empty;
                            // UTC timestamp in the form yyyy-MM-ddTHH:mm:ssZ, with each part read
                            // from the clock separately.
                            var eventDate = (DateTime.Now).ToUniversalTime().Year + "-" + (DateTime.Now).ToUniversalTime().Month.ToString("D2") + "-" + (DateTime.Now).ToUniversalTime().Day.ToString("D2") + "T" + (DateTime.Now).ToUniversalTime().Hour.ToString("D2") + ":" + (DateTime.Now).ToUniversalTime().Minute.ToString("D2") + ":" + (DateTime.Now).ToUniversalTime().Second.ToString("D2") + "Z";
                            var failureId = attribute["FailureID"];
                            // ResultCode is hexadecimal with an h marker, so 21h parses as 0x21,
                            // which is 33. Codes from 0 to 4 are skipped. Any other code sets
                            // batteryResult and produces an event.
                            var resultCode = Convert.ToInt32(attribute["ResultCode"].Replace("h", ""), 16);
                            // True when the previous file held any battery event, which allows the
                            // other slot's old event to be carried over.
                            var containData = lastEvents.Where(e => e.Category == "Battery.Health").Count() != 0;
                            if (!(0 <= resultCode && resultCode <= 4))
                            {
                                batteryResult = true;
                                string errorId = null;
                                var instance = attribute["instance"];
                                // ErrorId stays null for codes 32 to 36 and 48 to 52 and for any
                                // code outside the listed ranges. Codes 64 to 66, 68 to 73 and 112
                                // to 116 get 601 for slot 0 and 602 for slot 1. For example, 45h
                                // is 69, so slot 1 gets 602.
                                if ((32 <= resultCode && resultCode <= 36) || (48 <= resultCode && resultCode <= 52))
                                {
                                    errorId = null;
                                }
                                else if ((64 <= resultCode && resultCode <= 66) || (68 <= resultCode && resultCode <= 73) || (112 <= resultCode && resultCode <= 116))
                                {
                                    errorId = instance == "0" ? "601" : "602";
                                }
                                // Slot 0 adds its new event first. Then, if there were previous
                                // battery events and not both batteries failed now, each old event
                                // whose Index contains 1 is copied. Its error and failure IDs are
                                // reset to 0 when slot 1 now reports a FailureID that contains OK.
                                if (instance == "0")
                                {
                                    var componentSN = attribute["SerialNumber"];
                                    var val = Convert.ToInt32(attribute["ResultCode"].Replace("h", ""), 16);
                                    value = val.ToString();
                                    var index = "0";
                                    eventList.Add(new Event
                                    {
                                        Category = category,
                                        Value = value,
                                        EventDate = eventDate,
                                        ErrorId = errorId,
                                        FailureId = failureId,
                                        ComponentSN = componentSN,
                                        Index = index
                                    });
                                    if (containData && failedBatteryCount != 2)
                                    {
                                        foreach (var e in lastEvents.Where(e => e.Category == "Battery.Health").ToList())
                                        {
                                            var ind = e.Index;
                                            if (ind.Contains("1"))
                                            {
                                                // This is a substring test on the other slot's
                                                // current FailureID, so any value that contains OK
                                                // resets the carried IDs.
                                                bool isOk = batteryAttributes.Where(b => b["instance"] == "1" && b["FailureID"].Contains("OK")).Count() != 0;
                                                string errorid = "0";
                                                string failureid = "0";
                                                if (!isOk)
                                                {
                                                    errorid = e.ErrorId;
                                                    failureid = e.FailureId;
                                                }
                                                eventList.Add(new Event
                                                {
                                                    Category = e.Category,
                                                    Value = e.Value,
                                                    EventDate = e.EventDate,
                                                    ErrorId = errorid,
                                                    FailureId = failureid,
                                                    ComponentSN = e.ComponentSN,
                                                    Index = ind
                                                });
                                            }
                                        }
                                    }
                                }
                                else if (instance == "1")
                                {
                                    // Slot 1 mirrors slot 0, but it adds the carried-over slot 0
                                    // events before its own new event.
                                    var index = "1";
                                    if (containData && failedBatteryCount != 2)
                                    {
                                        foreach (var e in lastEvents.Where(e => e.Category == "Battery.Health").ToList())
                                        {
                                            var ind = e.Index;
                                            if (ind.Contains("0"))
                                            {
                                                bool isOk = batteryAttributes.Where(b => b["instance"] == "0" && b["FailureID"].Contains("OK")).Count() != 0;
                                                string errorid = "0";
                                                string failureid = "0";
                                                if (!isOk)
                                                {
                                                    errorid = e.ErrorId;
                                                    failureid = e.FailureId;
                                                }
                                                eventList.Add(new Event
                                                {
                                                    Category = e.Category,
                                                    Value = e.Value,
                                                    EventDate = e.EventDate,
                                                    ErrorId = errorid,
                                                    FailureId = failureid,
                                                    ComponentSN = e.ComponentSN,
                                                    Index = ind
                                                });
                                            }
                                        }
                                    }
                                    var val = Convert.ToInt32(attribute["ResultCode"].Replace("h", ""), 16);
                                    value = val.ToString();
                                    var componentSN1 = attribute["SerialNumber"];
                                    eventList.Add(new Event
                                    {
                                        Category = category,
                                        Value = value,
                                        EventDate = eventDate,
                                        ErrorId = errorId,
                                        FailureId = failureId,
                                        ComponentSN = componentSN1,
                                        Index = index
                                    });
                                }
                            }
                        }
                        // No battery failed in this run. Every previous battery event is
                        // re-emitted with error and failure IDs of 0, and its serial number and
                        // value are refreshed from the current record for that slot when one
                        // exists. An index containing 0 is looked up as slot 0, and anything else
                        // as slot 1. With no previous events, no battery event is written.
                        if (batteryResult == false)
                        {
                            List<Event> lastBatteryEvents = (from e in lastEvents where e.Category == "Battery.Health" select e).ToList();
                            var category = "Battery.Health";
                            foreach (var e in lastBatteryEvents)
                            {
                                var val = e.Value;
                                var eventDate = e.EventDate;
                                var componentSN = e.ComponentSN;
                                var index = e.Index;
                                if (index.Contains("0"))
                                {
                                    // FirstOrDefault gives null when no current record has that
                                    // instance, and then the old serial number and value are kept.
                                    var at = batteryAttributes.FirstOrDefault(b => b.Keys.Contains("instance") && b["instance"] == "0");
                                    if (at != null)
                                    {
                                        componentSN = at["SerialNumber"];
                                        var re = Convert.ToInt32(at["ResultCode"].Replace("h", ""), 16);
                                        val = re.ToString();
                                    }
                                }
                                else
                                {
                                    var at = batteryAttributes.FirstOrDefault(b => b.Keys.Contains("instance") && b["instance"] == "1");
                                    if (at != null)
                                    {
                                        componentSN = at["SerialNumber"];
                                        var re = Convert.ToInt32(at["ResultCode"].Replace("h", ""), 16);
                                        val = re.ToString();
                                    }
                                }
                                eventList.Add(new Event
                                {
                                    Category = category,
                                    Value = val,
                                    EventDate = eventDate,
                                    ErrorId = "0",
                                    FailureId = "0",
                                    ComponentSN = componentSN,
                                    Index = index
                                });
                            }
                        }
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("begin parse the hddAttributes", DebugLog.IndentType.None);
                        // containsDataHdd tells whether old storage events exist. c counts the
                        // current disk records that carry z0, and a count of 2 disables carrying
                        // over the other disk's old event.
                        var containsDataHdd = lastEvents.Where(e => e.Category == "Storage.Health").Count() != 0;
                        var diskResult = false;
                        var c = hddAttributes.Where(attribute => attribute.Keys.Contains("z0")).Count();
                        foreach (var attribute in hddAttributes)
                        {
                            var category = "Storage.Health";
                            // Missing attributes default to "0". z0 goes to FailureId, e0 to
                            // ErrorId and z31 to the index. z32 gives the serial number and z38
                            // the Value, and both are read only when z0 exists.
                            var data = attribute.Keys.Contains("z0") ? attribute["z0"] : "0";
                            var errorId = attribute.Keys.Contains("e0") ? attribute["e0"] : "0";
                            var eventDate = (DateTime.Now).ToUniversalTime().Year + "-" + (DateTime.Now).ToUniversalTime().Month.ToString("D2") + "-" + (DateTime.Now).ToUniversalTime().Day.ToString("D2") + "T" + (DateTime.Now).ToUniversalTime().Hour.ToString("D2") + ":" + (DateTime.Now).ToUniversalTime().Minute.ToString("D2") + ":" + (DateTime.Now).ToUniversalTime().Second.ToString("D2") + "Z";
                            var componentSN = attribute.Keys.Contains("z0") ? attribute["z32"] : "0";
                            var index = attribute.Keys.Contains("z31") ? attribute["z31"] : "0";
                            // A disk counts as failing when its z0 value is present and is not
                            // "0".
                            if (data != "0")//问题硬盘
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("bad hdd is:"+ componentSN, DebugLog.IndentType.None);
                                }
                                diskResult = true;
                                if (index == "0")
                                {
                                    // Value comes from z38 only when z0 exists; otherwise it is
                                    // "0".
                                    var componentsn = attribute.Keys.Contains("z0") ? attribute["z38"] : "0";
                                    eventList.Add(new Event
                                    {
                                        Category = category,
                                        Value = componentsn,
                                        EventDate = eventDate,
                                        ErrorId = errorId,
                                        FailureId = data,
                                        ComponentSN = componentSN,
                                        Index = index
                                    });
                                    if (containsDataHdd && c != 2)
                                    {
                                        foreach (var e in lastEvents.Where(e => e.Category == "Storage.Health").ToList())
                                        {
                                            var ind = e.Index;
                                            if (ind.Contains("1"))
                                            {
                                                // isOk here means the current results contain no
                                                // record for disk 1. Otherwise the old event's
                                                // Value, ErrorId and FailureId are kept: despite the
                                                // local variable names, each one is copied back into
                                                // its own field. When isOk is true, all three become
                                                // 0.
                                                bool isOk = hddAttributes.Where(h => h.Keys.Contains("z31") && h["z31"] == "1").Count() == 0;
                                                string sn = "0";
                                                string errorid = "0";
                                                string failureid = "0";
                                                if (!isOk)
                                                {
                                                    failureid = e.Value;
                                                    sn = e.ErrorId;
                                                    errorid = e.FailureId;
                                                }
                                                eventList.Add(new Event
                                                {
                                                    Category = e.Category,
                                                    Value = failureid,
                                                    EventDate = e.EventDate,
                                                    ErrorId = sn,
                                                    FailureId = errorid,
                                                    ComponentSN = e.ComponentSN,
                                                    Index = ind
                                                });
                                            }
                                        }
                                    }
                                }
                                else if (index == "1")
                                {
                                    // Disk 1 mirrors disk 0, but it adds the carried-over disk 0
                                    // events before its own new event.
                                    if (containsDataHdd && c != 2)
                                    {
                                        foreach (var e in lastEvents.Where(e => e.Category == "Storage.Health").ToList())
                                        {
                                            var ind = e.Index;
                                            if (ind.Contains("0"))
                                            {
                                                bool isOk = hddAttributes.Where(h => h.Keys.Contains("z31") && h["z31"] == "0").Count() == 0;
                                                string sn = "0";
                                                string errorid = "0";
                                                string failureid = "0";
                                                if (!isOk)
                                                {
                                                    failureid = e.Value;
                                                    sn = e.ErrorId;
                                                    errorid = e.FailureId;
                                                }
                                                eventList.Add(new Event
                                                {
                                                    Category = e.Category,
                                                    Value = failureid,
                                                    EventDate = e.EventDate,
                                                    ErrorId = sn,
                                                    FailureId = errorid,
                                                    ComponentSN = e.ComponentSN,
                                                    Index = ind
                                                });
                                            }
                                        }
                                    }
                                    var componentsn = attribute.Keys.Contains("z0") ? attribute["z38"] : "0";
                                    eventList.Add(new Event
                                    {
                                        Category = category,
                                        Value = componentsn,
                                        EventDate = eventDate,
                                        ErrorId = errorId,
                                        FailureId = data,
                                        ComponentSN = componentSN,
                                        Index = index
                                    });
                                }
                            }
                        }
                        // No disk failed. Each previous storage event is re-emitted as healthy,
                        // with value, error ID and failure ID of 0, keeping its old event date.
                        if (diskResult == false)
                        {
                            var category = "Storage.Health";
                            List<Event> lastHddEvents = (from e in lastEvents where e.Category == "Storage.Health" select e).ToList();
                            foreach (var e in lastHddEvents)
                            {
                                var componentSN = string.Empty;
                                var diskIndex = e.Index;
                                // A WMI query runs for each previous event. The serial number
                                // comes from the Win32_DiskDrive whose Index equals the event's
                                // index, and it stays empty when no drive matches.
                                var searcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_DiskDrive");
                                foreach (ManagementObject wmi_HD in searcher.Get())
                                {
                                    if (wmi_HD["Index"].ToString().Trim() == diskIndex)
                                    {
                                        componentSN = wmi_HD["SerialNumber"].ToString().Trim();
                                        break;
                                    }
                                }
                                eventList.Add(new Event
                                {
                                    Category = category,
                                    Value = "0",
                                    EventDate = e.EventDate,
                                    ErrorId = "0",
                                    FailureId = "0",
                                    ComponentSN = componentSN,
                                    Index = diskIndex
                                });
                            }
                        }
                        BatteryHDDEvents batteryHDDEvents = new BatteryHDDEvents();
                        batteryHDDEvents.Events = eventList;
                        // Serialized once here for logging, and again after duplicates are
                        // removed.
                        var eventData = SerializeUtil.Serialize(batteryHDDEvents);
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage(string.Format("final event data is:{0}", eventData), DebugLog.IndentType.None);
                        //write json file
                        try
                        {
                            // The old file is deleted before writing. When the new list is empty
                            // nothing is written, so an empty result leaves no Events.json behind.
                            if (File.Exists(eventJsonfilepath))
                            {
                                DebugLog.LogDebugMessage("remove the " + eventJsonfilepath + " before write new one", DebugLog.IndentType.None);
                                File.Delete(eventJsonfilepath);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.LogDebugMessage("Exception to remove the " + eventJsonfilepath+": "+ ex.ToString(), DebugLog.IndentType.None);
                        }
                        // Removes duplicates by a key that joins Index, Category, ComponentSN,
                        // Data, ErrorId, EventDate, FailureId and Value, with nulls treated as
                        // empty strings. The first occurrence in list order is kept.
                        if (eventList.Count() != 0)
                        {
                            //最后再对整个数据去重
                            var process = new List<string>();
                            IList<Event> eList = new List<Event>();
                            for (int i = 0; i < eventList.Count(); i++)
                            {
                                Event currentEvent = eventList[i];
                                var currentProcess = (currentEvent.Index==null?"": currentEvent.Index) + (currentEvent.Category == null ? "" : currentEvent.Category) + (currentEvent.ComponentSN == null ? "" : currentEvent.ComponentSN) + (currentEvent.Data == null ? "" : currentEvent.Data) + (currentEvent.ErrorId == null ? "" : currentEvent.ErrorId) + (currentEvent.EventDate == null ? "" : currentEvent.EventDate) + (currentEvent.FailureId == null ? "" : currentEvent.FailureId) + (currentEvent.Value == null ? "" : currentEvent.Value);
                                DebugLog.LogDebugMessage("current p=" + currentProcess, DebugLog.IndentType.None);
                                if (!process.Contains(currentProcess))
                                {
                                    DebugLog.LogDebugMessage("add p since it is not exist," + currentProcess, DebugLog.IndentType.None);
                                    process.Add(currentProcess);
                                    eList.Add(currentEvent);
                                }
                            }
                            batteryHDDEvents.Events = eList;
                            eventData = SerializeUtil.Serialize(batteryHDDEvents);
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("event Data after distinct : " + eventData, DebugLog.IndentType.None);
                            //write json file
                            try
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("eventData will be written to : " + eventJsonfilepath, DebugLog.IndentType.None);
                                // The deduplicated list replaces the one serialized earlier. Write
                                // errors are only logged.
                                StreamWriter w = new StreamWriter(eventJsonfilepath);
                                w.Write(eventData);
                                w.Close();
                            }
                            catch (Exception ex)
                            {
                                if(DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("exception when write eventData: " + ex.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ParseCeementLogForTest:" + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }
        /// <summary>
        /// Reads the configuration version that is embedded in the configuration library under the
        /// installation path stored in the registry. Returns null when the key, the file or the
        /// ConfigVersion element is missing, and on any exception. Assembly.LoadFile loads the
        /// library into this process only so that its manifest resource can be read.
        /// </summary>
        public static string GetConfigVersion()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM);
                if (rk == null)
                {
                    return null;
                }

                // The installation folder comes from the key's Path value, and the library is
                // expected in its Resources subfolder.
                string hpscfile = (string)rk.GetValue("Path") + "\\Resources\\HPSF_Config.dll";
                if (!File.Exists(hpscfile))
                {
                    return null;
                }

                Assembly asm = Assembly.LoadFile(hpscfile);
                System.IO.Stream strm = asm.GetManifestResourceStream("HPSF_Config.HPSF_CONFIG.xml");
                StreamReader sr = new StreamReader(strm);
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(sr.ReadToEnd());
                sr.Close();
                sr.Dispose();
                strm.Close();
                strm.Dispose();

                // If the GENERAL node is missing, the list indexer gives null and the next line
                // throws, which ends in the catch and returns null.
                XmlNode GeneralNode = xd.SelectNodes("/HPSF_CONFIG/GENERAL")[0];
                return GeneralNode["ConfigVersion"] != null ? GeneralNode["ConfigVersion"].InnerText : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Base key path for the three properties below, which build on each other. Devices_HKLM
        /// and the next property append to this one, and the last property appends to the one
        /// before it. The view prefix comes from Common.Set64BitPath, not from the Set64BitPath in
        /// this class.
        /// </summary>
        public static string HP_HKLM
        {
            get
            {
                return "SOFTWARE\\" + Common.Set64BitPath() + "HP\\";
            }
        }

        public static string Devices_HKLM
        {
            get
            {
                return HP_HKLM + @"HPActiveSupport\Devices";
            }
        }

        public static string HPSA_HKLM
        {
            get
            {
                return HP_HKLM + "HPActiveSupport";
            }
        }

        public static string HPSF_HKLM
        {
            get
            {
                return HPSA_HKLM + "\\HPSF";
            }
        }

        static bool IsExistHDWiags()
        {
            var flag = false;
            var windiagPackage = "Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\Repository\\Packages";
            // The package repository key is opened with write access, although it is only read
            // here.
            var packages = Registry.ClassesRoot.OpenSubKey(windiagPackage, true);
            if (packages!=null)
            {
                var subKeyNames = packages.GetSubKeyNames();
                foreach (var name in subKeyNames)
                {
                    if (name.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                    {
                        var prop = name.Substring(name.IndexOf("_") + 1);
                        var version = new System.Version(prop.Substring(0, prop.IndexOf("_")));

                        if (version < new System.Version("1.5.5.0"))
                            break;
                        var aumid = name + @"\HPPCHardwareDiagnosticsWindows\Capabilities\URLAssociations";

                        var aumidInfo = packages.OpenSubKey(aumid);
                        
                        if (aumidInfo==null||string.IsNullOrEmpty((string)aumidInfo.GetValue("hpdiags", "")))
                        {
                            break;
                        }

                        flag = true;
                        break;
                    }
                }
            }
            // The shortcut check is made whatever the package scan found, so either source is
            // enough.
            return IsExistHDWExe() || flag;
        }
        /// <summary>
        /// True when the Start Menu shortcut of the desktop diagnostics tool exists under
        /// Common.ProgramDataPath().
        /// </summary>
        private static bool IsExistHDWExe()
        {
            return File.Exists(Common.ProgramDataPath() + "\\Microsoft\\Windows\\Start Menu\\Programs\\HP Help and Support\\HP PC Hardware Diagnostics Windows.lnk");
        }

        /// <summary>
        /// Reads the first two letters of the UI language and the user's Geo nation ID from HKCU.
        /// It sets Location for the nations listed, and returns true only for the language and
        /// nation pairs in the second switch. For example, language de with nation 223 sets
        /// Location to CH and returns true, while en with 84 sets FR and returns false. A failed
        /// read makes that value empty, which ends in false.
        /// </summary>
        static bool check_LC_CC()
        {
            string LC = string.Empty;
            string CC = string.Empty;
            #region Get LC and CC
            try
            {
                LC = Common.UILanguageFromThread;
                LC = LC.Substring(0, 2);
            }
            catch (Exception e)
            {
                LC = "";
                DebugLog.LogDebugMessage("Exception when try to get lc in check_LC_CC: " + e.ToString(), DebugLog.IndentType.None);
            }

            try
            {
                // Nation holds the Windows GeoID as text. A missing Geo key makes OpenSubKey
                // return null and the call throw, which the catch below turns into an empty code.
                CC = (string)Registry.CurrentUser.OpenSubKey("Control Panel\\International\\Geo").GetValue("Nation");
            }
            catch (Exception e)
            {
                CC = "";
                DebugLog.LogDebugMessage("Exception when try to get cc in check_LC_CC: " + e.ToString(), DebugLog.IndentType.None);
            }
            #endregion
            DebugLog.LogDebugMessage("In check_LC_CC(), User Language lc =" + LC + ", User Location cc =" + CC, DebugLog.IndentType.None);
            #region Set Location value
            // Nations not in the table leave Location unchanged instead of clearing it.
            switch (CC)
            {
                case "84":
                    Location = "FR"; //FR=France
                    break;
                case "68":
                    Location = "IE"; //IE=Ireland
                    break;
                case "242":
                    Location = "GB"; //GB=United Kingdom
                    break;
                case "244":
                    Location = "US"; //US=United States
                    break;
                case "14":
                    Location = "AT"; // AT=Austria
                    break;
                case "94":
                    Location = "DE"; // DE=Germany
                    break;
                case "223":
                    Location = "CH"; // CH=Switzerland
                    break;
                case "118":
                    Location = "IT"; // IT=Italy
                    break;
                case "217":
                    Location = "ES"; // ES=Spain
                    break;
                case "191":
                    Location = "PL"; // PL=Poland
                    break;
                case "193":
                    Location = "PT"; // PT=Portugal
                    break;
                case "176":
                    Location = "NL"; // NL=Netherlands
                    break;
                case "21":
                    Location = "BE"; // BE=Belgium
                    break;
                case "61":
                    Location = "DK"; // DK=Denmark
                    break;
                case "221":
                    Location = "SE"; // SE=Sweden
                    break;
                case "77":
                    Location = "FI"; // FI=Finland
                    break;
                case "177":
                    Location = "NO"; // NO=Norway
                    break;
                case "167":
                    Location = "MY"; // MY=Malaysia
                    break;
                case "215":
                    Location = "SG"; // SG=Singapore
                    break;
                default:
                    break;
            }
            DebugLog.LogDebugMessage("In check_LC_CC(), Location=" + Location, DebugLog.IndentType.None);
            #endregion
            #region Check if need to run McAfee
            // Languages that are not listed return false through the default branch. A listed
            // language with an unlisted nation breaks out of the switch and returns false after
            // it.
            switch (LC)
            {
                case "en":
                    if (CC == "242" || CC == "68" || CC == "244" || CC == "167" || CC == "215")
                        return true;
                    break;
                case "fr":
                    if (CC == "84" || CC == "223" || CC == "21")
                        return true;
                    break;
                case "it":
                    if (CC == "118" || CC == "223")
                        return true;
                    break;
                case "es":
                    if (CC == "217")
                        return true;
                    break;
                case "fi":
                    if (CC == "77")
                        return true;
                    break;
                case "sv":
                    if (CC == "221")
                        return true;
                    break;
                case "nb":
                    if (CC == "177")
                        return true;
                    break;
                case "da":
                    if (CC == "61")
                        return true;
                    break;
                case "nl":
                    if (CC == "21" || CC == "176")
                        return true;
                    break;
                case "pl":
                    if (CC == "191")
                        return true;
                    break;
                case "pt":
                    if (CC == "193")
                        return true;
                    break;
                case "de":
                    if (CC == "223" || CC == "14" || CC == "94" || CC == "21")
                        return true;
                    break;
				default:
                    return false;
            }

            return false;
            #endregion
        }
    
        /// <summary>
        /// Decides how the antivirus flags are written. If the ObjectState subkey is missing, or
        /// has neither of the two NoAV marker values, the decision passes to the status-based
        /// method below. If either marker exists, NoAV is set to true and the vendor flag to false
        /// without further checks. SetValue with a bool stores the text True or False as a string
        /// value. A null devicesKey throws and is only logged.
        /// </summary>
        private static void SetNoAVKey(RegistryKey devicesKey)
        {
            try
            {
                RegistryKey hpsfObjectKey = Registry.LocalMachine.OpenSubKey(HPSF_HKLM + "\\ObjectState");

                if (hpsfObjectKey == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In SetNoAVKey, ObjectState reg key not exists, enter SetMcAfeeKeys", DebugLog.IndentType.None);
                    }
                    SetMcAfeeKeys(devicesKey);
                }
                else
                {
                    DebugLog.LogDebugMessage("In SetNoAVKey, ObjectState reg key exists", DebugLog.IndentType.None);
                    // Either marker alone is enough to write the two flags directly.
                    if (hpsfObjectKey.GetValue("McAfeeNoAV_A") != null || hpsfObjectKey.GetValue("McAfeeNoAV_B") != null)
                    {
                        DebugLog.LogDebugMessage("McAfeeNoAV_A or McAfeeNoAV_B is not null, so set NoAV key=true and McAfee=false directly", DebugLog.IndentType.None);

                        devicesKey.SetValue("NoAV", true);
                        devicesKey.SetValue("McAfee", false);
                    }
                    else
                    {
                        DebugLog.LogDebugMessage("both McAfeeNoAV_A and McAfeeNoAV_B are null, enter SetMcAfeeKeys", DebugLog.IndentType.None);
                        SetMcAfeeKeys(devicesKey);
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetNoAVKey method: " + e.ToString(), DebugLog.IndentType.None);
                }

            }
        }

        /// <summary>
        /// Writes NoAV, the vendor flag and a subscription date from security-center and
        /// antivirus-product data. When the ANTIVIRUS status isn't the good-health value, NoAV is
        /// set unless the vendor's product is installed and the machine is 94 days old or younger,
        /// in which case nothing is written. When the status is good, both values are removed if
        /// some product is on or isn't the built-in Windows antivirus, and then the first vendor
        /// product's status decides the flag and date. The caller checks that ANTIVIRUS exists
        /// before this indexer runs.
        /// </summary>
        private static void SetMcAfeeKeys(RegistryKey devicesKey)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Begin SetMcAfeeKey", DebugLog.IndentType.None);
                }

                //check to see if the "securityHealthAgent" report that there's no AV installed on the machines.
                if (SecurityCenter.GetComputerStatus()["ANTIVIRUS"] != "WSC_SECURITY_PROVIDER_HEALTH_GOOD")
                {

                    DebugLog.LogDebugMessage("PC security health is poor", DebugLog.IndentType.None);
                    McAfeeAPI mcAfeeAPI = new McAfeeAPI();
                    McAfeeAPI.AVProduct[] aVProducts = mcAfeeAPI.GetAVProducts();
                    DebugLog.LogDebugMessage("avProducts count=" + aVProducts.Length, DebugLog.IndentType.None);
                    // An empty product list also counts as having no antivirus.
                    if (aVProducts.Length == 0)
                    {
                        devicesKey.SetValue("NoAV", true);
                        devicesKey.SetValue("McAfee", false);
                    }
                    else
                    { 
                        bool aVContainsMcafee = false;
                        foreach(McAfeeAPI.AVProduct aVProduct in aVProducts)
                        {
                            // Vendor detection is a case-insensitive substring test on each
                            // product name.
                            if (aVProduct.Name.ToLower().Contains("mcafee"))
                            {
                                aVContainsMcafee = true;
                            }
                        }
                        // The flags are written when no vendor product is found, or when one is
                        // found and the age check reports a machine older than 94 days. Otherwise
                        // the existing values stay as they were.
                        if(!aVContainsMcafee ||(aVContainsMcafee && CheckMcAfeeClause()))
                        { 
                            devicesKey.SetValue("NoAV", true);
                            devicesKey.SetValue("McAfee", false);
                        }

                    }


                    DebugLog.Flush(true);

                }
                else//Deal with McAfee trialware scenarios
                {
                    DebugLog.LogDebugMessage("PC security health is good", DebugLog.IndentType.None);

                    McAfeeAPI mcAfeeAPI = new McAfeeAPI();
                    McAfeeAPI.AVProduct[] aVProducts = mcAfeeAPI.GetAVProducts();

                    foreach (McAfeeAPI.AVProduct avp in aVProducts)
                    {
                        DebugLog.LogDebugMessage("Status.ToString().ToLower()=" + avp.Status.ToString().ToLower(), DebugLog.IndentType.None);
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("the count of aVProducts is: " + aVProducts.Count(), DebugLog.IndentType.None);
                    }

                    if (aVProducts != null && aVProducts.Count() > 0)
                    {
                        // Keeps products that are on, plus any product not named as the built-in
                        // Windows antivirus, whatever its status. If none remain, NoAV is set to
                        // true.
                        var tmp=aVProducts.Where(e => e.Status.ToString().ToLower() == "on" || !e.Name.Contains("Windows Defender"));

                        if (tmp != null && tmp.Count() > 0)
                        {
                            // The old values are removed first, so when no vendor product is among
                            // the kept products, neither NoAV nor the vendor flag is left set.
                            devicesKey.DeleteValue("NoAV", false);
                            devicesKey.DeleteValue("McAfee", false);
                            DebugLog.LogDebugMessage("tmp count=" + tmp.Count(), DebugLog.IndentType.None);
                            for (int i = 0; i < tmp.Count(); i++)
                            {
                                McAfeeAPI.AVProduct av = tmp.ElementAt(i);
                                DebugLog.LogDebugMessage("av name:" + av.Name, DebugLog.IndentType.None);
                                DebugLog.LogDebugMessage("av name contains McAfee:" + av.Name.Contains("McAfee"), DebugLog.IndentType.None);
                            } 
                            for (int i = 0;i< tmp.Count(); i++)
                            {
                                McAfeeAPI.AVProduct av = tmp.ElementAt(i);
                                if (av.Name.Contains("McAfee"))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("one of the antivirus Product is McAfee", DebugLog.IndentType.None);
                                    }
                                    McAfeeAPI.McAfeeStatusInfo mcafeeStatus = av.McAfeeStatus;
                                    DebugLog.LogDebugMessage("McAfee status is null: " + (mcafeeStatus == null), DebugLog.IndentType.None);
                                    if (mcafeeStatus == null)
                                    {
                                        break;
                                    }

                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("McAfee status：" + mcafeeStatus.IsActive + "," + mcafeeStatus.DaysLeft.ToString() + "," + mcafeeStatus.DaysSinceExpiry.ToString(), DebugLog.IndentType.None);
                                    }

                                    // Active: the flag is set to true, and for a non-negative
                                    // DaysLeft the subscription value becomes today plus that many
                                    // days in yyyyMMdd form; 30 gives the date thirty days ahead.
                                    // Inactive: the flag is set to false, and only when DaysLeft
                                    // is 0 does the value become today minus DaysSinceExpiry.
                                    // Either way the loop ends at the first vendor product, and a
                                    // null status stops it before anything is written.
                                    if (mcafeeStatus.IsActive)
                                    {
                                        devicesKey.SetValue("McAfee", true);

                                        int daysLeft = mcafeeStatus.DaysLeft;
                                        if (daysLeft < 0)
                                        {
                                            break;
                                        }
                                        string daysleftAsDate = DateTime.Today.AddDays(daysLeft).ToString("yyyyMMdd", new CultureInfo("en-US"));

                                        devicesKey.SetValue("McAfeeSub", daysleftAsDate);
                                        break;
                                    }
                                    else
                                    {
                                        devicesKey.SetValue("McAfee", false);

                                        if (mcafeeStatus.DaysLeft == 0)
                                        {
                                            int DaysSinceExpiry = mcafeeStatus.DaysSinceExpiry;
                                            string daysleftAsDate = DateTime.Today.AddDays(-DaysSinceExpiry).ToString("yyyyMMdd", new CultureInfo("en-US"));

                                            devicesKey.SetValue("McAfeeSub", daysleftAsDate);
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("this antivirus Product is not McAfee", DebugLog.IndentType.None);
                                    }

                                }

                                   
                            }

                            DebugLog.Flush(true);
                        }
                        else
                        {
                            devicesKey.SetValue("NoAV", true);
                            devicesKey.SetValue("McAfee", false);
                        }
                    }
                    else
                    {
                        devicesKey.SetValue("NoAV", true);
                        devicesKey.SetValue("McAfee", false);
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetMcAfeeKeys method" + e.ToString(), DebugLog.IndentType.None);
                }

            }
        }

        /// <summary>
        /// Returns the Wow6432Node prefix when Is64BitSystem finds the 32-bit system folder, and an
        /// empty string otherwise.
        /// </summary>
        public static string Set64BitPath()
        {
            if (!Is64BitSystem)
            {
                return string.Empty;
            }

            return "WOW6432Node\\";
        }
        /// <summary>
        /// Detects a 64-bit OS by the presence of syswow64\notepad.exe under a Windows folder at
        /// the root of the system drive, for example C:\Windows\syswow64\notepad.exe.
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\syswow64\\notepad.exe");
            }
        }

        /// <summary>
        /// Parses a yyyyMMdd string and returns the whole days from that date to today. A date 100
        /// days ago gives 100, and a future date gives a negative number. An empty or malformed
        /// string, or a date that doesn't exist, gives 0.
        /// </summary>
        private static int calculateAge(string dateStr)
        {
            try
            {
                int age = 0;
                int theYear = int.Parse(dateStr.Substring(0, 4));
                int theMonth = int.Parse(dateStr.Substring(4, 2));
                int theDay = int.Parse(dateStr.Substring(6, 2));
                DateTime bod = new DateTime(theYear, theMonth, theDay);
                age = DateTime.Today.Subtract(bod).Days;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("The machine has been alive for " + age + " days  \r\n", DebugLog.IndentType.None);
                }
                return age;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception getting days from BOD: " + e.Message + " \r\n", DebugLog.IndentType.None);
                    
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the WSD value of the Warranty key, or an empty string when the value is missing.
        /// A missing key throws inside the try, which also yields an empty string.
        /// </summary>
        private static string getDateFromReg()
        {
            try
            {
                string dateStr = string.Empty;
                RegistryKey hpsfWarrantyKey = Registry.LocalMachine.OpenSubKey("Software\\" + Common.Set64BitPath() + "HP\\HPActiveSupport\\HPSF\\Warranty");

                // The value is cast to string, so a value stored with a non-string type throws and
                // ends in the catch with an empty result.
                if ((string)hpsfWarrantyKey.GetValue("WSD") != null)
                {

                    dateStr = (string)hpsfWarrantyKey.GetValue("WSD");

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The born on date for this machine is " + dateStr + " \r\n", DebugLog.IndentType.None);
                    }
                    return dateStr;
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The born on date for this machine is " + dateStr + " \r\n", DebugLog.IndentType.None);
                    }
                    return dateStr;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception getting date from registry: " + e.Message + " \r\n", DebugLog.IndentType.None);
                    
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// True only when the date from getDateFromReg is more than 94 days in the past: 95 days
        /// gives true and 94 gives false. A missing or bad date makes the age 0 and the result
        /// false.
        /// </summary>
        private static bool CheckMcAfeeClause()
        {

            bool senario2 = false;
            
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Starting ***  Check McAfee exclusivity clause  ****", DebugLog.IndentType.None);
            }
            
            try
            {
                
                // calculateAge and getDateFromReg both catch their own errors, so the catch here
                // is reached only by failures outside them.
                int MachineAge = calculateAge(getDateFromReg());

                if (MachineAge > 94)
                {
                    senario2 = true;
                }
                else
                {
                    senario2 = false;
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Is the Machine age is upper than 94 days? " + senario2, DebugLog.IndentType.None);
                }
 
            }

            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("An exception occurred while Checking McAfee exclusivity clause: " + ex.ToString(), DebugLog.IndentType.None);
                    
                }
            }
            
            return senario2;
        }

        /// <summary>
        /// Two checks must both pass. First, the protocol registration key must hold a value name
        /// that starts with the package prefix and ends with the expected suffix. Then the package
        /// repository must hold a package with that prefix whose version, between the first and
        /// second underscore, is at least 1.5.6.0. Any qualifying package makes the result true,
        /// and a missing key at either step gives false.
        /// </summary>
        private bool IfUWPWindiagInstalled()
        {
            bool windiagInstalledFlag = false;
            bool isContainsHpdiag = false;
            
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Begin to check if custom protocol is ok,HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Extensions\\windows.protocol\\hpdiags\\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n", DebugLog.IndentType.None);
            }

            var windowsProtocol = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Extensions\windows.protocol\hpdiags\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n");
            if (windowsProtocol != null)
            {
                // These are value names of the protocol key, not subkeys, despite the variable's
                // name.
                var subkeys = windowsProtocol.GetValueNames();
                if (subkeys == null && DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("GetValueNames() returns null", DebugLog.IndentType.None);
                }

                if (subkeys.Length == 0 && DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("GetValueNames() returns 0 items", DebugLog.IndentType.None);
                }

                //if custom protocol is register by a malware by the same name and the function depend on the custom protocol is launch, 
                //will get the malware not HP PC hardware diagnostics
                if (subkeys != null && subkeys.Length != 0)
                {
                    foreach (string s in subkeys)
                    {
                        if (s.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows") && s.EndsWith("v10z8vjag6ke6"))
                        {
                            isContainsHpdiag = true;
                        }
                        else if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("try to check AD2F1837.HPPCHardwareDiagnosticsWindows_1.5.X.XXXXX_x64__v10z8vjag6ke6, it is not safe", DebugLog.IndentType.None);
                        }
                    }
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Cannot open, HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Extensions\\windows.protocol\\hpdiags\\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n", DebugLog.IndentType.None);
                }
            }

            if (isContainsHpdiag)
            {
                RegistryKey packages = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
                if (packages != null)
                {
                    var subKeyNames = packages.GetSubKeyNames();

                    if (subKeyNames != null && subKeyNames.Length != 0)
                    {
                        foreach (string name in subKeyNames)
                        {
                            if (name.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                            {
                                int part1 = name.IndexOf("_");
                                int part2 = name.IndexOf("_", part1 + 1);
                                if (part1 > 0 && part2 > 0 && part1 < part2)
                                {
                                    Version version = new Version(name.Substring(part1 + 1, part2 - part1 - 1));
                                    Version winDiagsVersionCompareTo = new Version("1.5.6.0");
                                    if (version >= winDiagsVersionCompareTo)
                                    {
                                        windiagInstalledFlag = true;
                                    }
                                    else
                                    {
                                        DebugLog.LogDebugMessage("windiag version is lower than 1.5.6.0", DebugLog.IndentType.None);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return windiagInstalledFlag;
        }
        /// <summary>
        /// Runs the one action selected by the lowercased action string. fullpath is the
        /// installation folder under Program Files (x86) in a 64-bit process and under Program
        /// Files otherwise. Windows also gives a 32-bit process on a 64-bit system the x86 folder,
        /// so both branches point to the same place. Cases return early on failed checks, which
        /// only ends this method.
        /// </summary>
        private void ActionDispatcher(string action)
        {
            string fullpath = string.Empty;
            if (IntPtr.Size == 8)
            {
                fullpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                fullpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            fullpath = fullpath + "\\" + "HP" + "\\" + "HP Support Framework" + "\\";

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In launcher, the mainAppPath is: " + fullpath, DebugLog.IndentType.None);
            }
            
            switch (action)
            {
                #region iswindiaguwpexist
                // This label has no leading slash, so it is reached only when the first argument
                // is the bare word, in any case, and not the protocol form. It rewrites four
                // values under the support key. All four are deleted first so stale results don't
                // remain. The desktop tool's presence and product version are then recorded from
                // the shortcut target, and the store package's presence and version are recorded
                // if the protocol check passes.
                case "iswindiaguwpexist":
                    try
                    {
                        string regkey_hpactivesupportpath = "Software\\" + Common.Set64BitPath() + "HP\\HPActiveSupport";
                        // The key is opened for writing and created when missing. If either step
                        // fails, the catch is reached and nothing is recorded.
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(regkey_hpactivesupportpath, true);
                        if (key == null)
                        {
                            key = Registry.LocalMachine.CreateSubKey(regkey_hpactivesupportpath);
                        }

                        key.DeleteValue("IsWindiagExist", false);
                        key.DeleteValue("WindiagVersion", false);
                        key.DeleteValue("IsWindiagUWPExist", false);
                        key.DeleteValue("WindiagUWPVersion", false);

                        //if windiag win32 exist.
                        string Windiags = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        Windiags += "\\Microsoft\\Windows\\Start Menu\\Programs\\HP Help and Support\\HP PC Hardware Diagnostics Windows.lnk";
                        if (File.Exists(Windiags))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Windiag win32 exist", DebugLog.IndentType.None);
                            }
                            key.SetValue("IsWindiagExist", "true");

                            // GetShortcutTarget resolves the shortcut to its executable, whose
                            // ProductVersion is stored as text.
                            FileVersionInfo finf1 = FileVersionInfo.GetVersionInfo(Common.GetShortcutTarget(Windiags));
                            var windiagWin32Version = finf1.ProductVersion;

                            key.SetValue("WindiagVersion", windiagWin32Version);
                        }

                        //if windiag UWP exist.
                        bool isContainsHpdiag = false;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Begin to check if custom protocol is ok,HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Extensions\\windows.protocol\\hpdiags\\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n", DebugLog.IndentType.None);
                        }

                        var windowsProtocol = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Extensions\windows.protocol\hpdiags\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n");
                        if (windowsProtocol != null)
                        {
                            var subkeys = windowsProtocol.GetValueNames();
                            if (subkeys == null && DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("GetValueNames() returns null", DebugLog.IndentType.None);
                            }

                            if (subkeys.Length == 0 && DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("GetValueNames() returns 0 items", DebugLog.IndentType.None);
                            }

                            //if custom protocol is register by a malware by the same name and the function depend on the custom protocol is launch, 
                            //will get the malware not HP PC hardware diagnostics
                            if (subkeys != null && subkeys.Length != 0)
                            {
                                foreach (string s in subkeys)
                                {
                                    if (s.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows") && s.EndsWith("v10z8vjag6ke6"))
                                    {
                                        isContainsHpdiag = true;
                                    }
                                    else if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("try to check AD2F1837.HPPCHardwareDiagnosticsWindows_1.5.5.11638_x64__v10z8vjag6ke6, it is not safe", DebugLog.IndentType.None);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Cannot open, HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Extensions\\windows.protocol\\hpdiags\\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n", DebugLog.IndentType.None);
                            }
                        }

                        // Unlike IfUWPWindiagInstalled, no minimum version is applied here. Every
                        // package with the prefix sets the presence flag, so with several packages
                        // the last one's version is kept.
                        if (isContainsHpdiag)
                        {

                            RegistryKey packages = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
                            if (packages != null)
                            {
                                var subKeyNames = packages.GetSubKeyNames();
                                if (subKeyNames != null && subKeyNames.Length != 0)
                                {
                                    foreach (string name in subKeyNames)
                                    {
                                        if (name.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                                        {
                                            key.SetValue("IsWindiagUWPExist", "true");

                                            int part1 = name.IndexOf("_");
                                            int part2 = name.IndexOf("_", part1 + 1);
                                            if (part1 > 0 && part2 > 0 && part1 < part2)
                                            {
                                                string windiagUWPVersion = name.Substring(part1 + 1, part2 - part1 - 1);
                                                key.SetValue("WindiagUWPVersion", windiagUWPVersion);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (key != null)
                        {
                            key.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception when try to check if windiag exist: " + ex.ToString(), DebugLog.IndentType.None);
                        }
                    }
                    break;
                #endregion
                #region mcafee
                // Runs the antivirus-flag check only for the language and nation pairs that
                // check_LC_CC accepts. For Location US, it also requires ProductAudience to be
                // cons in the Devices key. The status map must contain ANTIVIRUS because the
                // flag-writing method indexes it directly. The Devices key is opened for writing
                // and disposed after SetNoAVKey.
                case "/mcafee":
                    try
                    {
                        if (!check_LC_CC())
                        {
                            DebugLog.LogDebugMessage("Check the LC CC get false, so return directly", DebugLog.IndentType.None);
                            return;
                        }
                        DebugLog.LogDebugMessage("in /mcafee switch, Location=" + Location, DebugLog.IndentType.None);
                        // Location was just set by check_LC_CC, so this test reflects the current
                        // user's nation, or a value left over from an earlier call.
                        if (Location == "US")
                        {
                            string productAudience = string.Empty;
                            RegistryKey sysInfoKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + Common.Set64BitPath() + "HP\\HPActiveSupport\\Devices");
                            if (sysInfoKey != null)
                            {
                                object objProductAudience = sysInfoKey.GetValue("ProductAudience");

                                if (objProductAudience != null)
                                {
                                    productAudience = objProductAudience.ToString();
                                }
                            }
                            if (productAudience == "cons")
                            {
                                DebugLog.LogDebugMessage("in /mcafee switch, product Audience is cons", DebugLog.IndentType.None);
                            }
                            else
                            {
                                DebugLog.LogDebugMessage("in /mcafee switch, product Audience is " + productAudience + ", return directly", DebugLog.IndentType.None);
                                return;
                            }

                        }
                        DebugLog.LogDebugMessage("Check Computer Status from SecurityCenter Class", DebugLog.IndentType.None);
                        var ret = SecurityCenter.GetComputerStatus();
                        foreach (var item in ret.Keys)
                        {
                            DebugLog.LogDebugMessage("key=" + item + ", value=" + ret[item], DebugLog.IndentType.None);
                        }
                        // Returning here leaves all existing flags unchanged.
                        if (!ret.ContainsKey("ANTIVIRUS"))
                        {
                            DebugLog.LogDebugMessage("security center does not contains ANTIVIRUS, so return directly", DebugLog.IndentType.None);
                            return;
                        }
                        // OpenSubKey gives null when the Devices key is missing; SetNoAVKey then
                        // throws internally and only logs.
                        using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(Devices_HKLM, true))
                        {
                            SetNoAVKey(devicesKey);
                        }
                    }
                    catch (Exception e)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception when run McAfee: " + e.ToString(), DebugLog.IndentType.None);
                        }
                    }
                    break;
                #endregion
                #region hpaudiocheck
                // Starts the bundled audio check tool from Resources without waiting, after its
                // signature has been verified; a failed check returns from the dispatcher. Only
                // this case tests that the file exists first. The launch cases that follow rely on
                // the signature check or the catch instead.
                case "/hpaudiocheck":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the HPAudioCheck.exe", DebugLog.IndentType.None);
                        }
                        string hpaudiocheckpath = fullpath + "Resources\\HPAudioCheck\\HPAudioCheck.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of HPAudioCheck.exe is:" + hpaudiocheckpath, DebugLog.IndentType.None);
                        }

                        if (File.Exists(hpaudiocheckpath))
                        {
                            try
                            {

                                // The signature is verified before Process.Start, so an unsigned
                                // file at this path is never started.
                                if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(hpaudiocheckpath))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In launcher," + hpaudiocheckpath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                    }
                                    return;
                                }
                                Process.Start(hpaudiocheckpath);
                            }
                            catch (Exception e)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Exception when run HPAudioCheck.exe in launcher:" + e.ToString(), DebugLog.IndentType.None);
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage(hpaudiocheckpath + "does not exist", DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region hpprintspooler
                // Same pattern for the print-spooler tool: a signature check, then a start without
                // waiting.
                case "/hpprintspooler":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the HP Print Spooler, HPPrintSpooler.exe", DebugLog.IndentType.None);
                        }
                        string hpprintspoolerpath = fullpath + "Resources\\HPPrintSpooler\\HPPrintSpooler.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of HPPrintSpooler is:" + hpprintspoolerpath, DebugLog.IndentType.None);
                        }
                        try
                        {
                            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(hpprintspoolerpath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In launcher," + hpprintspoolerpath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                }
                                return;
                            }
                            Process.Start(hpprintspoolerpath);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception when run HPPrintSpooler in launcher:" + e.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region ipgprintscandoctor
                // The print and scan launcher sits directly in Resources and follows the same
                // signature-then-start pattern.
                case "/ipgprintscandoctor":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the IPG Printer Scan doctor, PsDrLauncher.exe", DebugLog.IndentType.None);
                        }
                        string ipgprintscandoctorpath = fullpath + "Resources\\" + "PsDrLauncher.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of IPG Print Scan doctor is:" + ipgprintscandoctorpath, DebugLog.IndentType.None);
                        }
                        try
                        {
                            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(ipgprintscandoctorpath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In launcher," + ipgprintscandoctorpath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                }
                                return;
                            }
                            Process.Start(ipgprintscandoctorpath);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception when run printer scan doctor in launcher:" + e.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region hposcheck
                // The OS check tool is started without waiting, after the same signature check.
                case "/hposcheck":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the HPOSCheck.exe", DebugLog.IndentType.None);
                        }
                        string hposcheckpath = fullpath + "Resources\\HPOSCheck\\HPOSCheck.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of HPOSCheck is:" + hposcheckpath, DebugLog.IndentType.None);
                        }
                        try
                        {
                            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(hposcheckpath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In launcher," + hposcheckpath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                }
                                return;
                            }
                            Process myProcess = new Process();
                            ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(hposcheckpath);
                            // The tool receives the arguments /p 10.
                            myProcessStartInfo.Arguments = "/p 10";
                            myProcess.StartInfo = myProcessStartInfo;
                            myProcess.Start();
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception when run OS Check in launcher:" + e.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region hpperformancetuneup
                // Same signature-then-start pattern for the performance tool, with no arguments.
                case "/hpperformancetuneup":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the HPPerformanceTuneup.exe", DebugLog.IndentType.None);
                        }
                        string performancetuneuppath = fullpath + "Resources\\HPPerformanceTuneup\\HPPerformanceTuneup.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of HPPerformanceTuneup is:" + performancetuneuppath, DebugLog.IndentType.None);
                        }
                        try
                        {
                            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(performancetuneuppath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In launcher," + performancetuneuppath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                }
                                return;
                            }
                            Process.Start(performancetuneuppath);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception when run Performance Tuneup in launcher:" + e.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region hpnetworkcheck
                // Same pattern for the network check tool.
                case "/hpnetworkcheck":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the HPNC.exe", DebugLog.IndentType.None);
                        }
                        string hpnetworkcheckpath = fullpath + "Resources\\HPNetworkCheck\\HPNetworkCheck.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of HPNC is:" + hpnetworkcheckpath, DebugLog.IndentType.None);
                        }
                        try
                        {
                            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(hpnetworkcheckpath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In launcher," + hpnetworkcheckpath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                }
                                return;
                            }
                            Process myProcess = new Process();
                            ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(hpnetworkcheckpath);
                            // The network tool receives the arguments /p 70.
                            myProcessStartInfo.Arguments = "/p 70";
                            myProcess.StartInfo = myProcessStartInfo;
                            myProcess.Start();
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception when run HPNetworkCheck in launcher:" + e.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region hpbatterycheck
                // Same pattern for the battery check tool, with no arguments; the silent /s form
                // is used only by the test cases below.
                case "/hpbatterycheck":
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, run the HPBC.exe", DebugLog.IndentType.None);
                        }
                        string hpbatterycheckpath = fullpath + "Resources\\HPBatteryCheck\\HPBC.exe";

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In launcher, the path of HPBC.exe is:" + hpbatterycheckpath, DebugLog.IndentType.None);
                        }
                        try
                        {
                            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(hpbatterycheckpath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In launcher," + hpbatterycheckpath + " fail to verify the hp signature", DebugLog.IndentType.None);
                                }
                                return;
                            }
                            Process.Start(hpbatterycheckpath);

                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception when run HPBatteryCheck in launcher:" + e.ToString(), DebugLog.IndentType.None);
                            }
                        }
                    }
                    break;
                #endregion
                #region launchhphwdiagshortdst
                // Runs a short disk self-test, and only one at a time across sessions, by means of
                // a named global mutex. If the mutex already exists, this process doesn't run its
                // own test; it waits on the mutex until the running instance releases it. If
                // opening fails, the mutex is created and owned at once, and isFirstInstance
                // reports whether it was newly created.
                case "/launchhphwdiagshortdst":
                    #region Use mutext to get HDD test event

                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("enter the /launchhphwdiagshortdst case", DebugLog.IndentType.None);
                    // Everyone is granted modify and synchronize rights, so processes of other
                    // users can open and wait on the mutex.
                    var mutexSecurity = new System.Security.AccessControl.MutexSecurity();
                    mutexSecurity.AddAccessRule(new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.MutexRights.Modify | System.Security.AccessControl.MutexRights.Synchronize, System.Security.AccessControl.AccessControlType.Allow));
                    System.Threading.Mutex globalMutex = null;
                    bool isFirstInstance;
                    try
                    {
                        // Opening succeeds only when another process already created the mutex, so
                        // this path always counts as a second instance.
                        globalMutex = System.Threading.Mutex.OpenExisting("Global\\launchhphwdiagshortdst", System.Security.AccessControl.MutexRights.FullControl);
                        isFirstInstance = false;
                    }
                    catch (Exception)
                    {
                        // Created with initial ownership, so the creator holds the mutex for the
                        // whole test.
                        globalMutex = new System.Threading.Mutex(true, "Global\\launchhphwdiagshortdst", out isFirstInstance, mutexSecurity);
                    }
                    try
                    {
                        if (isFirstInstance)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Begin Run Hdd Test", DebugLog.IndentType.None);
                            // The stamp is taken before the test starts, so the event-log query
                            // sees only records from this run.
                            IsExistHDWiags();
                            var TestTime = DateTime.Now.ToUniversalTime();
                            string t1 = TestTime.Year + "-" + TestTime.Month.ToString("D2") + "-" + TestTime.Day.ToString("D2") + "T" + TestTime.Hour.ToString("D2") + ":" + TestTime.Minute.ToString("D2") + ":" + TestTime.Second.ToString("D2") + ".000000000Z";
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("the running test time is:" + t1, DebugLog.IndentType.None);

                            if (IsExistHDWExe())
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("begin run windiags exe version in launchhphwdiagshortdst", DebugLog.IndentType.None);

                                string filepath = Common.ProgramDataPath() + "\\Microsoft\\Windows\\Start Menu\\Programs\\HP Help and Support\\HP PC Hardware Diagnostics Windows.lnk";
                                string fileName =Common.GetShortcutTarget(filepath);
                                Version verCompareTo = new Version(Common.GetWindiagVersion(false));
                                Version version = new Version("1.5.6.0");
                                if (verCompareTo >= version)
                                {
                                    int timeOut = 600000;
                                    if (System.Threading.Tasks.Task.Run(() =>
                                    {
                                        RunTestWithArguments("-shortdst", fileName);
                                    }).Wait(timeOut))
                                    {
                                        if(DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("run windiags exe version::HDDTest is finished", DebugLog.IndentType.None);
                                        ParseCeementLogForTest(t1);
                                    };
                                }
                            }
                            else if (IfUWPWindiagInstalled())
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("begin run windiags uwp version in launchhphwdiagshortdst", DebugLog.IndentType.None);
                                int timeOut = 600000;
                                if (System.Threading.Tasks.Task.Run(() =>
                                {
                                    RunTestWithArguments("", "hpdiags://shortdst", true);
                                }).Wait(timeOut))
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("run windiags uwp version::HDDTest is finished", DebugLog.IndentType.None);
                                    ParseCeementLogForTest(t1);
                                };

                            }
                            else
                            {
                                DebugLog.LogDebugMessage("windiag UWP not exist. so do nothing.", DebugLog.IndentType.None);
                            }
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("End Run Hdd Test", DebugLog.IndentType.None);
                            // Released only on the path that created and owns the mutex. The
                            // finally block disposes the handle on both paths.
                            globalMutex.ReleaseMutex();
                            DebugLog.LogDebugMessage("Release the Mutex", DebugLog.IndentType.None);
                        }
                        else
                        {
                            DebugLog.LogDebugMessage("try to run windiag again, wait until the first one exist", DebugLog.IndentType.None);
                            // A second caller blocks here until the first releases the mutex, and
                            // then returns without testing.
                            globalMutex.WaitOne();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception in RunHDDTestSilently:" + ex.ToString(), DebugLog.IndentType.None);
                        }

                    }
                    finally
                    {
                        if (globalMutex != null)
                        {
                            globalMutex.Dispose();
                            globalMutex = null;
                        }
                    }
                    #endregion
                    break;
                #endregion
                #region  launchhphwdiagbatterytest
                // Battery-only run. Capacity is read first, and on the vendor's notebooks it is
                // also stored in the registry and the history file. The desktop tool's version
                // decides whether the run happens, but the process actually started is the battery
                // check tool with /s, and only when some battery reported data and the tool
                // exists. If it finishes within ten minutes, the code waits two seconds and then
                // parses the event log from the stamp.
                case"/launchhphwdiagbatterytest":
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("enter the /launchhphwdiagbatterytest case", DebugLog.IndentType.None);
                        try
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Begin Run Battery Test", DebugLog.IndentType.None);
                            var batterycapacity = GetBatteryCapacity();
                            // Both conditions come from Common; on other machines capacity is read
                            // but neither stored nor recorded.
                            if (Common.IsHPMachine && Common.GetProductTypeforHostPC().ToUpper() == "NOTEBOOK")
                            {
                                SaveBatteryCheckValue(batterycapacity);
                                BuildBatteryHistory(batterycapacity);
                            }

                            // A null result, meaning the library is missing or an error occurred,
                            // and an empty dictionary both skip the battery tool.
                            var isNeedRunBatteryTest = batterycapacity != null && batterycapacity.Count() > 0;

                            var TestTime = DateTime.Now.ToUniversalTime();
                            string t1 = TestTime.Year + "-" + TestTime.Month.ToString("D2") + "-" + TestTime.Day.ToString("D2") + "T" + TestTime.Hour.ToString("D2") + ":" + TestTime.Minute.ToString("D2") + ":" + TestTime.Second.ToString("D2") + ".000000000Z";
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("the running test time is:" + t1, DebugLog.IndentType.None);

                            if (IsExistHDWExe())
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("begin run windiags exe version in launchhphwdiagbatterytest", DebugLog.IndentType.None);

                                System.Text.StringBuilder filepath1 = new System.Text.StringBuilder();
                                // The version is read from the executable's file version info,
                                // unlike the shortdst case, which asks Common for it.
                                filepath1.Append(Common.GetProgramFilesPath()).Append("\\HP\\HpHwDiag\\HpHwDiagA.exe");
                                FileVersionInfo finf1 = FileVersionInfo.GetVersionInfo(filepath1.ToString());
                                Version verCompareTo = new Version(finf1.ProductVersion);
                                Version version = new Version("1.5.6.0");
                                if (verCompareTo >= version)
                                {
                                    
                                    int timeOut = 600000;
                                    if (System.Threading.Tasks.Task.Run(() =>
                                    {
                                        
                                        if (isNeedRunBatteryTest)
                                        {
                                            string batterytestpath = Common.GetProgramFilesPath() + "\\Velvito-Packard\\HP Support Framework\\Resources\\HPBatteryCheck\\HPBC.exe";
                                            if (File.Exists(batterytestpath))
                                            {
                                                RunTestWithArguments(@"/s", batterytestpath);
                                            }
                                        }
                                    }).Wait(timeOut))
                                    {
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("run windiags exe version::BatteryTest is finished in launchhphwdiagbatterytest", DebugLog.IndentType.None);

                                        // The two-second pause happens only after a completed run,
                                        // before the event log is queried.
                                        System.Threading.Thread.Sleep(2000);
                                        ParseCeementLogForTest(t1);
                                    };
                                }
                            }
                            else if (IfUWPWindiagInstalled())
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("begin run windiags uwp version in launchhphwdiagbatterytest", DebugLog.IndentType.None);
                                int timeOut = 600000;
                                if (System.Threading.Tasks.Task.Run(() =>
                                {
                                    if (isNeedRunBatteryTest)
                                    {
                                        string batterytestpath = Common.GetProgramFilesPath() + "\\Velvito-Packard\\HP Support Framework\\Resources\\HPBatteryCheck\\HPBC.exe";
                                        if (File.Exists(batterytestpath))
                                        {
                                            RunTestWithArguments(@"/s", batterytestpath, false);
                                        }
                                    }
                                }).Wait(timeOut))
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("run windiags uwp version::BatteryTest is finished", DebugLog.IndentType.None);

                                    System.Threading.Thread.Sleep(2000);
                                    ParseCeementLogForTest(t1);
                                };

                            }
                            else
                            {
                                DebugLog.LogDebugMessage("windiag UWP not exist. so do nothing.", DebugLog.IndentType.None);
                            }
                            
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("End Run Battery Test in launchhphwdiagbatterytest", DebugLog.IndentType.None);
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception in RunBatteryTestSilently:" + ex.ToString(), DebugLog.IndentType.None);
                            }

                        }
                    }
                    break;
                #endregion
                #region launchhphwdiagbatterytestandshortdst
                // Battery test and short disk test in sequence, each with its own ten-minute wait.
                // The disk test starts only if the battery step finished in time, and the event
                // log is parsed once, after the disk test. When no battery data was found, both
                // branches skip the battery step but still run the disk test.
                case "/launchhphwdiagbatterytestandshortdst":
                    {
                        bool isNeedRunBatteryTest;
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("enter the /launchhphwdiagbatterytestandshortdst case", DebugLog.IndentType.None);
                        var batterycapacity = GetBatteryCapacity();
                        if (Common.IsHPMachine && Common.GetProductTypeforHostPC().ToUpper() == "NOTEBOOK")
                        {
                            SaveBatteryCheckValue(batterycapacity);
                            BuildBatteryHistory(batterycapacity);
                        }
                        isNeedRunBatteryTest = batterycapacity != null && batterycapacity.Count() > 0;

                        try
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Begin Run Battery and Hdd Test", DebugLog.IndentType.None);

                            var TestTime = DateTime.Now.ToUniversalTime();
                            string t1 = TestTime.Year + "-" + TestTime.Month.ToString("D2") + "-" + TestTime.Day.ToString("D2") + "T" + TestTime.Hour.ToString("D2") + ":" + TestTime.Minute.ToString("D2") + ":" + TestTime.Second.ToString("D2") + ".000000000Z";
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("the running test time is:" + t1, DebugLog.IndentType.None);

                            if (IsExistHDWExe())
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("begin run windiags exe version", DebugLog.IndentType.None);

                                var filepath1 = new System.Text.StringBuilder();
                                filepath1.Append(Common.GetProgramFilesPath()).Append("\\HP\\HpHwDiag\\HpHwDiagA.exe");
                                string fileName = filepath1.ToString();
                                FileVersionInfo finf1 = FileVersionInfo.GetVersionInfo(fileName);
                                Version verCompareTo = new Version(finf1.ProductVersion);
                                Version version = new Version("1.5.6.0");
                                if (verCompareTo >= version)
                                {
                                    int timeOut = 600000;
                                    if (System.Threading.Tasks.Task.Run(() =>
                                    {
                                        if (isNeedRunBatteryTest)
                                        {
                                            string batterytestpath = Common.GetProgramFilesPath() + "\\Velvito-Packard\\HP Support Framework\\Resources\\HPBatteryCheck\\HPBC.exe";
                                            if (File.Exists(batterytestpath))
                                            {
                                                RunTestWithArguments(@"/s", batterytestpath);
                                            }
                                        }
                                    }).Wait(timeOut))
                                    {
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("run windiags exe version::BatteryTest is finished", DebugLog.IndentType.None);
                                        
                                        System.Threading.Thread.Sleep(2000);
                                        // The disk test is started only after the battery step
                                        // completed and the two-second pause passed.
                                        if (System.Threading.Tasks.Task.Run(() =>
                                        {
                                            RunTestWithArguments("-shortdst", fileName);
                                        }).Wait(timeOut))
                                        {
                                            if (DebugLog.IsDebug)
                                                DebugLog.LogDebugMessage("run windiags exe version::HDDTest is finished", DebugLog.IndentType.None);
                                            ParseCeementLogForTest(t1);
                                        };
                                    };
                                }
                            }
                            else if (IfUWPWindiagInstalled())
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("begin run windiags uwp version", DebugLog.IndentType.None);
                                int timeOut = 600000;
                                if (System.Threading.Tasks.Task.Run(() =>
                                {
                                    if (isNeedRunBatteryTest)
                                    {
                                        string batterytestpath = Common.GetProgramFilesPath() + "\\Velvito-Packard\\HP Support Framework\\Resources\\HPBatteryCheck\\HPBC.exe";
                                        if (File.Exists(batterytestpath))
                                        {
                                            RunTestWithArguments(@"/s", batterytestpath);
                                        }
                                    }
                                }).Wait(timeOut))
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("run windiags uwp version::BatteryTest is finished", DebugLog.IndentType.None);
                                    System.Threading.Thread.Sleep(2000);
                                    if (System.Threading.Tasks.Task.Run(() =>
                                    {
                                        RunTestWithArguments("",@"hpdiags://shortdst",true);
                                    }).Wait(timeOut))
                                    {
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("run windiags uwp version::HDDTest is finished", DebugLog.IndentType.None);
                                        ParseCeementLogForTest(t1);
                                    };
                                };
                            }
                            else 
                            {
                                DebugLog.LogDebugMessage("windiag UWP not exist. so do nothing.", DebugLog.IndentType.None);
                            }

                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("End Run Battery and Hdd Test", DebugLog.IndentType.None);
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception in RunBatteryAndHDDTestSilently:" + ex.ToString(), DebugLog.IndentType.None);
                            }

                        }
                    }
                    break;
                #endregion
                case "/launchhphwdiag":
                    #region    // Call for Standalone Win Diags - for UWP Version of windiags
                    //硬件检测工具启动逻辑：检测快捷方式，不存在，则检测硬件检测工具的UWP包是否安装，已安装按照协议启动，未安装打开solution.html文件。
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("enter the /launchhphwdiag case", DebugLog.IndentType.None);
                    string winprams = string.Empty;
                    var file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\HP Help and Support\\HP PC Hardware Diagnostics Windows.lnk";
                    if (File.Exists(file))
                    {
                        winprams = file;
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("run desktop shortcut:" + winprams, DebugLog.IndentType.None);
                        Process.Start(file);
                    }

                    if (string.IsNullOrEmpty(winprams))
                    {
                        if (IntPtr.Size == 8)
                        {

                            // These fixed paths are tried only when the shortcut is absent, and
                            // the folder depends on the process pointer size.
                            var file1 = "C:\\Program Files (x86)\\Hp\\HpHwDiag\\HpHwDiagA.exe";
                            if (File.Exists(file1))
                            {
                                winprams = file1;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("Windiag run X64:" + winprams, DebugLog.IndentType.None);
                                Process.Start(file1);
                            }
                        }
                        else
                        {
                            var file2 = "C:\\Program Files\\Hp\\HpHwDiag\\HpHwDiagA.exe";
                            if (File.Exists(file2))
                            {
                                winprams = file2;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("Windiag run X86:" + winprams, DebugLog.IndentType.None);
                                Process.Start(file2);
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(winprams))
                    {
                        var windowsProtocol = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Extensions\windows.protocol\hpdiags\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n");
                        var flag = false;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Begin to check if custom protocol is ok,HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Extensions\\windows.protocol\\hpdiags\\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n", DebugLog.IndentType.None);
                        }
                        if (windowsProtocol != null)
                        {
                            var subkeys = windowsProtocol.GetValueNames();
                            if (subkeys == null && DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("GetValueNames() returns null", DebugLog.IndentType.None);
                            }

                            if (subkeys.Length == 0 && DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("GetValueNames() returns 0 items", DebugLog.IndentType.None);
                            }

                            //if custom protocol is register by a malware by the same name and the function depend on the custom protocol is launch, 
                            //will get the malware not HP PC hardware diagnostics
                            if (subkeys != null && subkeys.Length != 0)
                            {
                                foreach (string s in subkeys)
                                {
                                    if (s.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows") && s.EndsWith("v10z8vjag6ke6"))
                                    {
                                        flag = true;
                                    }
                                    else if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("try to check AD2F1837.HPPCHardwareDiagnosticsWindows_1.5.5.11638_x64__v10z8vjag6ke6, it is not safe", DebugLog.IndentType.None);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Cannot open, HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Extensions\\windows.protocol\\hpdiags\\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n", DebugLog.IndentType.None);
                            }
                        }
                        if (flag)
                        {
                            RegistryKey packages = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
                            if (packages != null)
                            {
                                var subKeyNames = packages.GetSubKeyNames();
                                if (subKeyNames != null && subKeyNames.Length != 0)
                                {
                                    foreach (string name in subKeyNames)
                                    {
                                        if (name.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                                        {
                                            int part1 = name.IndexOf("_");
                                            int part2 = name.IndexOf("_", part1 + 1);
                                            if (part1 > 0 && part2 > 0 && part1 < part2)
                                            {
                                                Version version = new Version(name.Substring(part1 + 1, part2 - part1 - 1));
                                                Version winDiagsVersionCompareTo = new Version("1.5.5.0");
                                                if (version >= winDiagsVersionCompareTo)
                                                {
                                                    try
                                                    {
                                                        if (DebugLog.IsDebug)
                                                            DebugLog.LogDebugMessage("the received windiag param is:" + action, DebugLog.IndentType.None);
                                                        if (action.EndsWith("shortdst"))
                                                            Process.Start("hpdiags://shortdst");
                                                        else if (action.EndsWith("batterytest"))
                                                            Process.Start("hpdiags://batterytest");
                                                        else
                                                            Process.Start("hpdiags://");
                                                        // Success is recorded only after Process.Start
                                                        // returned without throwing. The break stops at the
                                                        // first qualifying package, even if the start
                                                        // failed.
                                                        winprams = "HP PC Hardware Diagnostics Windows UWP";
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        if (DebugLog.IsDebug)
                                                        {
                                                            DebugLog.LogDebugMessage("Exception to start the hpdiags:// by cmd.exe:" + ex.ToString(), DebugLog.IndentType.None);
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    try
                    {
                        if (string.IsNullOrEmpty(winprams))
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Windiag run HPSFViewer.exe to show Solution_WinDiags.html", DebugLog.IndentType.None);

                            string fullPathtoSolutions = string.Empty;
                            try
                            {
                                fullPathtoSolutions = fullpath + "solutions" + "\\";
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("in launcher, exception when get SolutionsDirectory :" + ex.ToString(), DebugLog.IndentType.None);
                                }
                            }

                            string SupportLocale = string.Empty;
                            try
                            {
                                SupportLocale = "";

                                try
                                {
                                    // The solution page's language folder comes from the Lang
                                    // value. If the read fails, that part is empty and the
                                    // solutions folder itself is checked.
                                    SupportLocale = (string)Registry.LocalMachine.OpenSubKey(@"Software\" + (IntPtr.Size == 8 ? @"Wow6432Node\" : "") + "HP" + @"\HPActiveSupport\HPHC").GetValue("Lang");
                                }
                                catch
                                {
                                }
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("in launcher, exception when get Locale :" + ex.ToString(), DebugLog.IndentType.None);
                                }
                            }

                            string solutionFileName = fullPathtoSolutions + SupportLocale + "\\" + "Solution_WinDiags.html";
                            if (File.Exists(solutionFileName))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Send the solution file in following location:" + solutionFileName, DebugLog.IndentType.None);
                                }
                                try
                                {
                                    winprams = solutionFileName;

                                    // The viewer runs with the installation folder as its working
                                    // directory and only the file name as argument. A start
                                    // failure clears winprams so that the RegURL route runs.
                                    Process myProcess = new Process();
                                    ProcessStartInfo myProcessStartInfo = new ProcessStartInfo();
                                    myProcessStartInfo.FileName = fullpath + "Resources\\HPSFViewer.exe";
                                    myProcessStartInfo.Arguments = "Solution_WinDiags.html";
                                    myProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    myProcessStartInfo.WorkingDirectory = fullpath;
                                    myProcess.StartInfo = myProcessStartInfo;
                                    myProcess.Start();
                                }
                                catch (Exception ex)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Exception when HPSFViewer.exe run, will let redirect user to install file page, the exception:" + winprams + Environment.NewLine + ex.ToString(), DebugLog.IndentType.None);
                                    }

                                    winprams = string.Empty;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Reached when every earlier route failed or found nothing; the fallback URL
                    // is opened with the parsed serial number.
                    if (string.IsNullOrEmpty(winprams))
                    {
                        new LordaRix.Actions.RegURL().OpenRegURL("learnwindiags", Parser.serialNumber, "");
                        break;
                    }
                    #endregion
                    break;
                #region launchprinterhome
                // Opens the embedded web page of the printer whose serial number was parsed. Its
                // Location value is read from the per-user device key first, and then from the
                // machine device key. A ping with a 3000 ms timeout decides what happens next.
                // Success opens an http URL built from the location in the default handler.
                // Failure or an exception shows a localized warning, with the English text used
                // when no translation exists. With no location, nothing is shown.
                case "/launchprinterhome":
                    {
                        string printerLocation = string.Empty;
                        string deviceKeyPath = "Software\\HP\\HPSF\\Devices\\" + serialNumber;
                        RegistryKey deviceKey = null;
                        try
                        {
                            deviceKey = Registry.CurrentUser.OpenSubKey(deviceKeyPath);
                            if (deviceKey != null)
                            {
                                object objLocation = deviceKey.GetValue("Location", null);
                                if (objLocation != null)
                                {
                                    printerLocation = objLocation.ToString();
                                }
                            }

                            if (string.IsNullOrEmpty(printerLocation))
                            {
                                deviceKeyPath = "Software\\" + (IntPtr.Size == 8 ? "Wow6432Node\\" : "") + "HP\\HPActiveSupport\\Devices\\" + serialNumber;
                                deviceKey = Registry.LocalMachine.OpenSubKey(deviceKeyPath);
                                if (deviceKey != null)
                                {
                                    object objLocation = deviceKey.GetValue("Location", null);
                                    if (objLocation != null)
                                    {
                                        printerLocation = objLocation.ToString();
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(printerLocation))
                            {
                                bool isNotResponding = false;
                                try
                                {
                                    using (Ping ping = new Ping())
                                    {
                                        // Ping accepts a host name or an IP address, so Location
                                        // can be either. A name that can't be resolved throws,
                                        // which the catch counts as not responding.
                                        if (ping.Send(printerLocation, 3000).Status == IPStatus.Success)
                                        {
                                            Process.Start("http://" + printerLocation);
                                        }
                                        else
                                        {
                                            isNotResponding = true;
                                        }
                                    }
                                }
                                catch
                                {
                                    isNotResponding = true;
                                }

                                if (isNotResponding)
                                {
                                    // The title can be empty when no translation is found, since
                                    // it has no English fallback.
                                    string title = GetTranslation("launchPrinterHome_Title");
                                    string message = "Because the printer is not responding, the printer home page is unavailable at this time. Check the printer power and if printer is connected and try again.";
                                    string translatedMessage = GetTranslation("launchPrinterHome_Message");
                                    if (!string.IsNullOrEmpty(translatedMessage))
                                    {
                                        message = translatedMessage;
                                    }
                                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("In Parser.cs, Exception when get location of device:" + Environment.NewLine + ex.ToString(), DebugLog.IndentType.None);
                            }
                        }
                        finally
                        {
                            if (deviceKey != null)
                            {
                                deviceKey.Close();
                            }
                        }
                    }
                    break;
                #endregion
                #region hpeservice
                case "/hpeservice":
                    // The launch logic lives in the Actions helper class; this case only creates
                    // it.
                    LordaRix.Actions.HPeService hpeService = new LordaRix.Actions.HPeService();
                    hpeService.LaunchEService();
                    break;
                #endregion
                #region hpuserguide
                case "/hpuserguide":
                    // Same delegation for the user guide.
                    LordaRix.Actions.UserGuide userGuide = new LordaRix.Actions.UserGuide();
                    userGuide.LaunchUserGuide();
                    break;
                #endregion
                #region hpproductpage
                // Uses the helper class when the flag from ErrorWindow is set, and otherwise
                // RegURL with the SupportLink value.
                case "/hpproductpage":
                    if (isHPSA7)
                    {
                        Actions.HPProductPage.LaunchProductPage();
                    }
                    else
                    {
                        new LordaRix.Actions.RegURL().OpenRegURL("hpproductpage", Parser.serialNumber, "SupportLink");
                    }
                    break;
                #endregion
                #region hpproductfaq
                // With the flag set, this case does nothing; otherwise RegURL opens the FaqLink.
                case "/hpproductfaq":
                    if (isHPSA7)
                    {
                    }
                    else
                    {
                        new LordaRix.Actions.RegURL().OpenRegURL("hpproductfaq", Parser.serialNumber, "FaqLink");
                    }
                    break;
                #endregion
                #region hponlineuserguide
                // With the flag set, this case does nothing; otherwise RegURL opens the
                // ManualLink.
                case "/hponlineuserguide":
                    if (isHPSA7)
                    {

                    }
                    else
                    {
                        new LordaRix.Actions.RegURL().OpenRegURL("hponlineuserguide", Parser.serialNumber, "ManualLink");
                    }
                    break;
                #endregion
                #region hubchat
                // Builds chat URL parameters. The language is the part of the UI language before
                // the first dash, and the country is the two characters after the last dash, so
                // fr-CA gives fr and CA. A two-letter user location overrides that country, and a
                // non-empty GetCCC result overrides it again when UseCCC is set. Any exception,
                // such as a UI language without a dash, skips the launch silently.
                case "/hubchat":
                    try
                    {
                        string pn = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.SystemInformation.HPSystemInformation", "ProductNumber", null, null, false, true).ToString();
                        string uiLang = string.Empty;
                        try
                        {
                            uiLang = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "UILanguage", null, null, true, true).ToString();
                        }
                        catch
                        {
                            uiLang = "en-US";
                        }
                        // If reading the UI language throws, en-US is used, giving en and US.
                        string lc = uiLang.Substring(0, uiLang.IndexOf("-"));
                        string cc = uiLang.Substring(uiLang.LastIndexOf("-") + 1, 2);

                        string userlocation = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "UserLocation", null, null, true, true).ToString();
                        if (!string.IsNullOrEmpty(userlocation) && userlocation.Length == 2)
                        {
                            cc = userlocation;
                        }

                        if (IsUsingCCC)
                        {
                            if (!string.IsNullOrEmpty(GetCCC()))
                            {
                                cc = GetCCC();
                            }
                        }

                        // ent is 1 when IsWarrantyExpired reports current coverage and 0
                        // otherwise, and it is URL-encoded before use.
                        int entflag = IsWarrantyExpired();
                        string urlPrams = @"&h_lang=" + lc + @"&h_cc=" + cc + @"&h_product=" + pn + @"&ent=" + HttpUtility.UrlEncode(entflag.ToString());

                        // The serial number string is passed as the start of the URL, followed by
                        // the parameters.
                        Utilities.ProcessLauncherHelper.LaunchURL(Parser.serialNumber + urlPrams);
                    }
                    catch { }
                    break;
                #endregion
                // Actions that match no case. The /cb_ and /hp_ prefixes start recovery programs,
                // and anything else is opened as a named URL.
                default:
                    #region callback
                    try
                    {
                        if (!string.IsNullOrEmpty(action))
                        {
                            if (action.StartsWith("/cb_"))
                            {
                                // The real action is cut from context, which is expected to start
                                // with the four-character prefix, so /cb_restore gives /restore.
                                // This holds when the argument arrived bare or when context was
                                // rewritten from the normalized action.
                                action = "/" + Parser.context.Substring(4);
                                try
                                {
                                    string pfolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                                    // On a 64-bit system the search uses the x86 Program Files
                                    // folder, and the suffix is appended when ProgramFiles didn't
                                    // already include it.
                                    if ((bool)DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Is64BitSystem", null, null, true, true))
                                    {
                                        if (pfolder.IndexOf(" (x86)") == -1)
                                        {
                                            pfolder += " (x86)";
                                        }
                                    }

                                    string p = string.Empty;
                                    string p1 = pfolder + @"\HP\HP Recovery Manager\rebecca.exe";
                                    string p2 = pfolder + @"\Hewlett-Packard\HP Recovery Manager\rebecca.exe";
                                    string p3 = pfolder + @"\Hewlett-Packard\Recovery\RecoveryMgr.exe";
                                    bool isRecoveryMgr = false;

                                    // The first of the three candidate paths that exists is used,
                                    // and only the third receives the action as its arguments.
                                    if (System.IO.File.Exists(p1))
                                    {
                                        p = p1;
                                    }
                                    else if (System.IO.File.Exists(p2))
                                    {
                                        p = p2;
                                    }
                                    else if (System.IO.File.Exists(p3))
                                    {
                                        p = p3;
                                        isRecoveryMgr = true;
                                    }

                                    if (string.IsNullOrEmpty(p) || !System.IO.File.Exists(p))
                                    {
                                        return;
                                    }

                                    // The program is started only when its signature matches one
                                    // of four signer names.
                                    if (LordaRix.Security.Validation.VerifyHPSignature(p, "cyberlink") ||
                                        LordaRix.Security.Validation.VerifyHPSignature(p, "velvito-packard") ||
                                        LordaRix.Security.Validation.VerifyHPSignature(p, "velvito packard") ||
                                        LordaRix.Security.Validation.VerifyHPSignature(p, "hp inc"))
                                    {
                                        ProcessStartInfo startInfo = new ProcessStartInfo();
                                        if (isRecoveryMgr)
                                        {
                                            startInfo.Arguments = action;
                                        }
                                        startInfo.FileName = p;

                                        Process process = new Process();
                                        process.StartInfo = startInfo;
                                        process.Start();
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (action.StartsWith("/hp_"))
                            {
                                // Here the text after the prefix is a file name inside the
                                // recovery folder, so /hp_tool.exe gives tool.exe. When the file
                                // is missing under Program Files, the x86 folder is tried on
                                // 64-bit systems; if it is still missing, nothing runs.
                                action = Parser.context.Substring(4);
                                try
                                {
                                    string pfolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                                    string exepath1 = pfolder + @"\Hewlett-Packard\HP Recovery Manager\" + action;
                                    if (!File.Exists(exepath1))
                                    {
                                        if ((bool)DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Is64BitSystem", null, null, true, true))
                                        {
                                            exepath1 = pfolder.IndexOf(" (x86)") > 0 ? pfolder + @"\Hewlett-Packard\HP Recovery Manager\" + action : pfolder + @" (x86)\Hewlett-Packard\HP Recovery Manager\" + action;
                                            if (!File.Exists(exepath1))
                                            {
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                    //the program must stay inside the recovery manager's folder
                                    if (!Path.GetFullPath(exepath1).StartsWith(Path.GetFullPath(exepath1.Substring(0, exepath1.Length - action.Length)), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Reached when the resolved path leaves the folder. For
                                        // example, a name of ..\other.exe resolves above the
                                        // recovery folder, so GetFullPath no longer starts with
                                        // the folder's full path.
                                        return;
                                    }
                                    // Three signer names are accepted, and the serial number, when
                                    // present, is passed as the only argument.
                                    if (LordaRix.Security.Validation.VerifyHPSignature(exepath1, "velvito-packard") ||
                                        LordaRix.Security.Validation.VerifyHPSignature(exepath1, "velvito packard") ||
                                        LordaRix.Security.Validation.VerifyHPSignature(exepath1, "hp inc"))
                                    {
                                        ProcessStartInfo startInfo = new ProcessStartInfo();
                                        if (!string.IsNullOrEmpty(Parser.serialNumber))
                                        {
                                            startInfo.Arguments = Parser.serialNumber;
                                        }
                                        startInfo.FileName = exepath1;

                                        Process process = new Process();
                                        process.StartInfo = startInfo;
                                        process.Start();
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Other actions lose their leading slash, so /support becomes
                                // support. They then go to RegURL, or to LaunchRedirector when the
                                // flag from ErrorWindow is set.
                                if (action[0] == '/')
                                {
                                    action = action.Substring(1, action.Length - 1);
                                }

                                if (!isHPSA7)
                                {
                                    new LordaRix.Actions.RegURL().OpenRegURL(action, Parser.serialNumber, "");
                                }
                                else
                                {
                                    LordaRix.Utilities.ProcessLauncherHelper.LaunchRedirector(action);
                                }
                            }
                        }
                    }
                    catch { }
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Keeps one capacity series per battery in BatteryHistory.json, keyed by CTLabel, with at
        /// most one entry per day. A battery that is already listed gets a new entry when today is
        /// later than its last entry's date, or has that entry's capacity replaced when the date is
        /// today. A battery that isn't listed is added with a single entry. A null input returns
        /// before anything is created, and any exception leaves the file as it was.
        /// </summary>
        private static void BuildBatteryHistory(Dictionary<string, CapacityInfo> batterycapacity)
        {
            try
            {
                string path = ConstantPaths.Device_ProgramData;
                string filename = "BatteryHistory.json";

                BatteryHistory batteryHistory = new BatteryHistory();
                batteryHistory.Batteries = new List<BatteryInfo>();

                if(batterycapacity == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("No battery data.", DebugLog.IndentType.None);
                    return;
                }

                if (!Directory.Exists(path))
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Devices folder no exist, create it.", DebugLog.IndentType.None);
                    Directory.CreateDirectory(path);
                }

                if (File.Exists(path + "\\" + filename))
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Start to update the battery history.", DebugLog.IndentType.None);
                    // The stored file is deserialized in full, and the whole object is written
                    // back at the end.
                    batteryHistory = SerializeUtil.Deserialize<BatteryHistory>(File.ReadAllText(path + "\\" + filename));
                    foreach (KeyValuePair<string, CapacityInfo> capacityItem in batterycapacity)
                    {
                        int notEqualCTLabcount = 0;
                        foreach (var batteryItem in batteryHistory.Batteries)
                        {
                            if (capacityItem.Key == batteryItem.CTLabel)
                            {
                                Capacity lastCharge = batteryItem.ChargeCapacity.Last();
                                int lastDate = Convert.ToInt32(lastCharge.D);
                                int today = Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US")));
                                // The yyyyMMdd strings are converted to int; eight-digit values
                                // fit and compare in date order. A last entry dated after today is
                                // left untouched.
                                if (today > lastDate)
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Add new history.", DebugLog.IndentType.None);
                                    batteryItem.ChargeCapacity.Add(new Capacity()
                                    {
                                        D = today.ToString(),
                                        C = capacityItem.Value.Capacity
                                    });
                                }
                                else if (today == lastDate)
                                {
                                    // On the same day, only a changed capacity rewrites the last
                                    // entry; for example 85 becomes 84.
                                    if (capacityItem.Value.Capacity != lastCharge.C)
                                    {
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("Update the latest history with the new capacity.", DebugLog.IndentType.None);
                                        lastCharge.C = capacityItem.Value.Capacity;
                                    }
                                }
                            }
                            else
                            {
                                notEqualCTLabcount++;
                            }
                        }
                        // A label that matches none of the stored batteries is added as a new
                        // battery. This includes an empty list, where 0 >= 0.
                        if (notEqualCTLabcount >= batteryHistory.Batteries.Count)
                        {
                            BatteryInfo newBattery = CreatNewBattery(capacityItem);
                            if (newBattery != null)
                            {
                                batteryHistory.Batteries.Add(newBattery);
                            }
                        }
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Start to create new battery history.", DebugLog.IndentType.None);
                    
                    foreach (KeyValuePair<string, CapacityInfo> capacityItem in batterycapacity)
                    {
                        BatteryInfo newBattery = CreatNewBattery(capacityItem);
                        if (newBattery != null)
                        {
                            batteryHistory.Batteries.Add(newBattery);
                        }
                    }
                }

                //write back to the file 
                string eventData = SerializeUtil.Serialize<BatteryHistory>(batteryHistory);
                // The file is replaced in full, so a reading that stops partway leaves the whole
                // file as it was.
                File.WriteAllText(path + "\\" + filename, eventData);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in BuildBatteryHistory method: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Creates a history record with one entry dated today in yyyyMMdd form. Returns null only
        /// if building it throws.
        /// </summary>
        private static BatteryInfo CreatNewBattery(KeyValuePair<string, CapacityInfo> capacityItem)
        {
            try
            {
                BatteryInfo newBatteryInfo = new BatteryInfo();
                Capacity newCapacity = new Capacity();
                newCapacity.D = DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US"));
                newCapacity.C = capacityItem.Value.Capacity;
                newBatteryInfo.ChargeCapacity = new List<Capacity>();
                newBatteryInfo.ChargeCapacity.Add(newCapacity);
                newBatteryInfo.CTLabel = capacityItem.Key;
                return newBatteryInfo;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in CreatNewBattery method: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors the current battery readings into the Devices key. The values for slots 1 and 2
        /// are deleted, and then Bc&lt;n&gt;, Bc&lt;n&gt;Date and Battery&lt;n&gt;Sn are written
        /// for each reading in the dictionary's enumeration order, starting at 1. An empty
        /// dictionary leaves the slots cleared, while a null one or a missing key changes nothing.
        /// </summary>
        private static void SaveBatteryCheckValue(Dictionary<string, CapacityInfo> capacities)
        {
            try
            {
                if (capacities == null)
                {
                    return;
                }
                int batteryNum = 1;

                using (RegistryKey devices = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true))
                {
                    if (devices == null)
                    {
                        return;
                    }
                    /*Remove previous battery info.*/
                    devices.DeleteValue("Bc1", false);
                    // Deleting with false as the second argument ignores values that don't exist,
                    // so a first run doesn't throw.
                    devices.DeleteValue("Bc1Date", false);
                    devices.DeleteValue("Bc2", false);
                    devices.DeleteValue("Bc2Date", false);
                    devices.DeleteValue("Battery1Sn", false);
                    devices.DeleteValue("Battery2Sn", false);
                    foreach (KeyValuePair<string, CapacityInfo> capacityItem in capacities)
                    {
                        // Capacity is stored as the percentage text computed by
                        // GetBatteryCapacity, for example 84.
                        devices.SetValue("Bc" + batteryNum, capacityItem.Value.Capacity);
                        devices.SetValue("Bc" + batteryNum + "Date", DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US")));
                        devices.SetValue("Battery" + batteryNum + "Sn", capacityItem.Value.SerialNumber);
                        batteryNum++;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SaveBatteryCheckValue method:" + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Reads up to two batteries through the interop library, found in one of two shared
        /// folders, with a Net4.5 subfolder when Common reports the newer suite. For each slot, the
        /// battery info command is run and its third argument is read back as XML. Capacity is
        /// LastFullChargeCapacity*100/DesignCapacity with integer division, so 4200*100/5000 gives
        /// 84. Returns an empty dictionary when no slot gives XML, and null when the library is
        /// missing or on an exception such as a repeated CTLabel or a zero design capacity.
        /// </summary>
        private static Dictionary<string, CapacityInfo> GetBatteryCapacity()
        {
            try
            {
                bool dllExisted = true;
                string programFilesPath = Common.GetProgramFilesPath();

                string hpshared_net45 = "";
                // The subfolder choice depends only on Common.IsHPSA8OrLater; both shared folders
                // are checked with the same suffix.
                if (Common.IsHPSA8OrLater)
                {
                    hpshared_net45 = "\\Net4.5";
                }

                if (File.Exists(programFilesPath + @"\HP" + @"\Shared" + hpshared_net45 + @"\Interop.hputilsLib.dll"))
                {
                    programFilesPath = programFilesPath + @"\HP" + @"\Shared" + hpshared_net45 + @"\Interop.hputilsLib.dll";
                }
                else if (File.Exists(programFilesPath + @"\Hewlett-Packard" + @"\Shared" + hpshared_net45 + @"\Interop.hputilsLib.dll"))
                {
                    programFilesPath = programFilesPath + @"\Hewlett-Packard" + @"\Shared" + hpshared_net45 + @"\Interop.hputilsLib.dll";
                }
                else
                {
                    dllExisted = false;
                }

                if (dllExisted)
                {
                    Dictionary<string, CapacityInfo> batterycapacity = new Dictionary<string, CapacityInfo>();
                    for (int i = 0; i < 2; i++)
                    {
                        DynamicInvoke.Invoke(programFilesPath, "hputilsLib.CaslCommandClass", "Execute", new object[] { "Battery.Info", Convert.ToByte(i), new object() }, null, true, false);
                        bool hasBattery = false;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        try
                        {
                            // Element 1 of LastParameterSet is treated as the argument array of
                            // the last call, and its third element holds the command's output.
                            // Output that doesn't start with an XML declaration means there is no
                            // data for that slot.
                            object[] parameters = (object[])DynamicInvoke.LastParameterSet[1];
                            if (parameters[2].ToString().StartsWith("<?xml"))
                            {
                                xmlDoc.LoadXml(parameters[2].ToString());
                                hasBattery = true;
                            }
                            else
                            {
                                DebugLog.LogDebugMessage("Error: Battery " + (i + 1) + " no data.", DebugLog.IndentType.None);
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.LogDebugMessage("Exception:" + ex.Message, DebugLog.IndentType.None);
                        }

                        if (hasBattery)
                        {
                            string designcapacity = xmlDoc.GetElementsByTagName("DesignCapacity")[0].InnerText;
                            string lastfullchargecapacity = xmlDoc.GetElementsByTagName("LastFullChargeCapacity")[0].InnerText;
                            string ctlabel = xmlDoc.GetElementsByTagName("CTLabel")[0].InnerText;
                            // Integer division drops the fraction, so 4199*100/5000 gives 83, not
                            // 83.98.
                            int capacity = Convert.ToInt32(lastfullchargecapacity) * 100 / Convert.ToInt32(designcapacity);
                            string serialNumber = xmlDoc.GetElementsByTagName("SerialNumber")[0].InnerText;
                            DebugLog.LogDebugMessage("Battery" + (i + 1) + " : " + ctlabel + "," + capacity.ToString() + "%," + serialNumber, DebugLog.IndentType.None);
                            // CTLabel is the dictionary key, so two slots that report the same
                            // label throw here, which makes the method return null.
                            batterycapacity.Add(ctlabel, new CapacityInfo()
                            {
                                Capacity = capacity.ToString(),
                                SerialNumber = serialNumber
                            });
                        }
                    }
                    return batterycapacity;
                }
                else
                {
                    DebugLog.LogDebugMessage("Related dll file not exists!", DebugLog.IndentType.None);
                }
               
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetBatteryCapacity method: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 1 while the machine is still covered and 0 afterwards, despite the name. The end
        /// date is CED or WED. Without either, it is the born-on date plus six months, and without
        /// that, DateTime.MinValue plus six months, which gives 0. Now includes the time of day, so
        /// on the end date itself the result is already 0; at 10:00 on that day, Now is later than
        /// the day's midnight.
        /// </summary>
        private int IsWarrantyExpired()
        {
            try
            {
                DateTime warrantyEndDate = GetWarrantyEndDate();
                if (warrantyEndDate == DateTime.MinValue)
                {
                    // A born-on date three months ago gives an end date three months ahead, and so
                    // a result of 1.
                    warrantyEndDate = GetWarrantyBODDate().AddMonths(6);
                }

                if (DateTime.Now <= warrantyEndDate)
                {
                    return 1;
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Parses Born_On_Date as yyyyMMdd in the Gregorian calendar of en-US. An empty value, all
        /// zeros, a missing key or a parse failure gives DateTime.MinValue.
        /// </summary>
        private DateTime GetWarrantyBODDate()
        {
            try
            {
                System.Globalization.DateTimeFormatInfo myDTFI = new System.Globalization.CultureInfo("en-US", true).DateTimeFormat;

                RegistryKey hpwarrantyKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath", null, null, true, true).ToString() + @"HP\HPActiveSupport\HPSF\Warranty");
                if (hpwarrantyKey != null)
                {
                    string bod = (string)hpwarrantyKey.GetValue("Born_On_Date", string.Empty);
                    if (!string.IsNullOrEmpty(bod) && bod.ToLowerInvariant() != "00000000")
                    {
                        return new DateTime(Convert.ToInt32(bod.Substring(0, 4)), Convert.ToInt32(bod.Substring(4, 2)), Convert.ToInt32(bod.Substring(6, 2)), myDTFI.Calendar);
                    }
                }
                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Prefers CED and falls back to WED when CED is missing or all zeros, then parses the
        /// value as yyyyMMdd. Gives DateTime.MinValue when neither is usable or parsing fails.
        /// </summary>
        private DateTime GetWarrantyEndDate()
        {
            try
            {
                System.Globalization.DateTimeFormatInfo myDTFI = new System.Globalization.CultureInfo("en-US", true).DateTimeFormat;

                RegistryKey hpwarrantyKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath", null, null, true, true).ToString() + @"HP\HPActiveSupport\HPSF\Warranty");
                if (hpwarrantyKey != null)
                {
                    string warrantyEndDate = (string)hpwarrantyKey.GetValue("CED", string.Empty);
                    // The all-zeros text counts as missing, so a zeroed CED still lets WED be
                    // used.
                    if (string.IsNullOrEmpty(warrantyEndDate) || warrantyEndDate.ToLowerInvariant() == "00000000")
                    {
                        warrantyEndDate = (string)hpwarrantyKey.GetValue("WED", string.Empty);
                    }

                    if (!string.IsNullOrEmpty(warrantyEndDate) && warrantyEndDate.ToLowerInvariant() != "00000000")
                    {
                        return new DateTime(Convert.ToInt32(warrantyEndDate.Substring(0, 4)), Convert.ToInt32(warrantyEndDate.Substring(4, 2)), Convert.ToInt32(warrantyEndDate.Substring(6, 2)), myDTFI.Calendar);
                    }
                }
                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
