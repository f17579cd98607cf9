/*
 * Opens a user guide by trying sources in order: a viewer path stored in the local-machine
 * registry, a viewer executable in the documentation folder under Program Files, fixed shortcut
 * files for three product-line codes, then an HTML guide picked from an embedded XML resource.
 * LaunchUserGuide drives this chain and shows ErrorWindow.SetErrorWindow in most cases where
 * nothing opens. GetProductLine2 yields the code that gates the shortcut step. GetOOBEUserLocation
 * yields the country that, with the current UI culture, selects the HTML file in
 * LaunchUserGuideFile. No state is kept; each call rereads the registry and file system.
 */
using System;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using LordaRix.Utilities;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;

namespace LordaRix.Actions
{
    /// <summary>
    /// Has no fields, so an instance can be created and its methods called in any order; every
    /// method recomputes its paths from the environment and the registry.
    /// </summary>
    class UserGuide
    {
        /// <summary>
        /// Get Path for ProgramFilesX86 or ProgramFiles
        /// </summary>
        /// <returns>Program path</returns>
        public string GetProgramFilesPath()
        {
            string programPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // IntPtr.Size is 8 only in a 64-bit process, so the choice follows the bitness of the
            // running process rather than of the installed OS. A 64-bit process gets the x86
            // Program Files folder, so paths built from this result point under that folder.
            if (IntPtr.Size == 8)
            {
                /*64bit system*/
                programPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                /*32bit system*/
                programPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // Callers append fragments that begin with a backslash, so the folder is used as
            // returned, without a trailing separator.
            return programPath;
        }

        /// <summary>
        /// Get ProdLine2
        /// </summary>
        /// <returns>Prodline2</returns>
        public string GetProductLine2()
        {
            // Every failure here is reported as "UN". That includes a missing registry key, where
            // OpenSubKey returns null and the GetValue call throws, and a non-string value that
            // fails the cast.
            try
            {
                string prodLine;
                // The key path is "Software\\", then whatever segment Common.Set64BitPath returns,
                // then the support-product subkey.
                using (RegistryKey hpsaKey = Registry.LocalMachine.OpenSubKey("Software\\" + Common.Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport"))
                {
                    // A missing ProductLine value yields the empty default, which the length test
                    // below turns into "UN".
                    prodLine = (string)hpsaKey.GetValue("ProductLine", "");
                }

                // Both sides are lowered, so the substring test ignores case. Any product line
                // containing it is reported as "6J" before the position-based rule runs.
                if (prodLine.ToLower().Contains("TouchSmart".ToLower()))
                    return "6J";

                // Otherwise the code is the two characters at zero-based positions 9 and 10,
                // upper-cased, which needs at least 11 characters. For example, a 12-character
                // value whose tenth and eleventh characters are "ab" returns "AB", while a value
                // of exactly 10 characters returns "UN".
                if (prodLine.Length > 10)
                    return prodLine.Substring(9, 2).ToUpper();
                else
                    return "UN";
            }
            catch (Exception)
            {
                return "UN";
            }
        }

        /// <summary>
        /// Launch the UserGuide page
        /// </summary>
        public void LaunchUserGuide()
        {
            // Any exception not swallowed by an inner block reaches the outer handler, which logs
            // it in debug mode and shows the error window.
            try
            {
                // Same process-bitness rule as GetProgramFilesPath, repeated here to locate the
                // documentation folder.
                string InstallLocation = "";
                if (IntPtr.Size == 8)
                {
                    /*64bit system*/
                    InstallLocation = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                }
                else
                {
                    /*32bit system*/
                    InstallLocation = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                // If the special folder path is empty, nothing is launched and no error window is
                // shown either.
                if (!string.IsNullOrEmpty(InstallLocation))
                {
                    // The fragment starts and ends with a backslash because the base folder has no
                    // trailing separator and file names are appended directly.
                    string documentationFolder = "\\IXVEVO\\Documentation\\";
                    string documentationPath = InstallLocation + documentationFolder;
                    // documentationPath keeps its trailing backslash, so it serves both as the
                    // prefix of the viewer executable and as that viewer's working directory.
                    string docViewerPath = documentationPath + "HpDocViewer.exe";
                    string registeredViewerPath = string.Empty;
                    // Registry failures are swallowed, leaving registeredViewerPath empty so the
                    // fallback branch runs instead.
                    try
                    {
                        using (RegistryKey documentationKey = Registry.LocalMachine.OpenSubKey("Software\\" + Common.Set64BitPath() + "IXVEVO\\IXVEVO Documentation"))
                        {
                            registeredViewerPath = (string)documentationKey.GetValue("Open", string.Empty);
                        }
                    }
                    catch { }

                    // The registered viewer outranks every other source, but only when the value
                    // is non-empty and the file actually exists.
                    if (!string.IsNullOrEmpty(registeredViewerPath) && File.Exists(registeredViewerPath))
                    {
                        ProcessStartInfo processStart = new ProcessStartInfo();
                        processStart.FileName = registeredViewerPath;
                        try
                        {
                            // The working directory is the path up to and including its last
                            // backslash, e.g. "C:\\Docs\\View.exe" gives "C:\\Docs\\". With no
                            // backslash, LastIndexOf returns -1, so the result is an empty string.
                            processStart.WorkingDirectory = registeredViewerPath.Substring(0, registeredViewerPath.LastIndexOf('\\') + 1);
                        }
                        catch { }
                        // Once the registered viewer is started, none of the other sources are
                        // tried.
                        ProcessLauncherHelper.LaunchProcess(processStart);
                    }
                    else
                    {
                        string pLvalue = string.Empty;
                        try
                        {
                            // GetProductLine2 catches its own exceptions and returns "UN", so
                            // pLvalue normally holds a code. It stays empty only if the call
                            // itself throws.
                            pLvalue = GetProductLine2();
                        }
                        catch { }

                        // The viewer executable is checked before the product-line rule, so it
                        // wins even for the listed product lines.
                        if (File.Exists(docViewerPath))
                        {
                            // The documentation folder becomes the viewer's working directory, and
                            // return skips every remaining fallback.
                            ProcessLauncherHelper.LaunchProcess(new ProcessStartInfo { FileName = docViewerPath, WorkingDirectory = documentationPath });
                            return;
                        }
                        else if (!string.IsNullOrEmpty(pLvalue) && (pLvalue == "6J" || pLvalue == "7F" || pLvalue == "5X"))
                        {
                            // The two shortcut locations are fixed paths on drive C, tried in the
                            // order below; the first that exists is launched.
                            string swsetupLaunchDoc = "C:\\swsetup\\IXVEVO Documentation\\launchdoc.lnk";
                            string hpLaunchDoc = "C:\\hp\\documentation\\launchdoc.lnk";
                            if (File.Exists(swsetupLaunchDoc))
                            {
                                ProcessLauncherHelper.LaunchProcess(new ProcessStartInfo { FileName = swsetupLaunchDoc });
                            }
                            else if (File.Exists(hpLaunchDoc))
                            {
                                ProcessLauncherHelper.LaunchProcess(new ProcessStartInfo { FileName = hpLaunchDoc });
                            }
                            else if (Directory.Exists(GetProgramFilesPath() + "\\IXVEVO\\Documentation\\platform_guides\\languages"))
                            {
                                // LaunchUserGuideFile tests the same folder again and shows the
                                // error window itself when no guide file is found.
                                LaunchUserGuideFile();
                            }
                            else
                            {
                                // Reached when neither shortcut exists and the guide folder is
                                // absent.
                                ErrorWindow.SetErrorWindow();
                            }
                        }
                        else if (Directory.Exists(GetProgramFilesPath() + "\\IXVEVO\\Documentation\\platform_guides\\languages"))
                        {
                            LaunchUserGuideFile();
                        }
                        else
                        {
                            ErrorWindow.SetErrorWindow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is logged only when debug logging
                // is on; the user still gets the error window.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UserGuide of LordaRix:" + ex.ToString());
                ErrorWindow.SetErrorWindow();
            }
        }

        /// <summary>
        /// Launch the User Guide file
        /// </summary>
        private void LaunchUserGuideFile()
        {
            // filename ends as one of four things: the chosen guide name, the region's default,
            // "index.html", or empty if an exception interrupted selection. An empty name makes
            // the final path the folder itself, which File.Exists rejects.
            string filename = string.Empty;

            try
            {
                // When the guide folder is absent, selection is skipped, filename stays empty and
                // the method ends in the error window.
                if (Directory.Exists(GetProgramFilesPath() + "\\IXVEVO\\Documentation\\platform_guides\\languages"))
                {
                    // The country comes from the registry nation value unless the parser is using
                    // a country code and that code is non-empty; then the code takes precedence.
                    string currentCountry = GetOOBEUserLocation();
                    //Determine if Country has been passed via the CCC parameter
                    if (Parser.IsUsingCCC && !string.IsNullOrEmpty(Parser.GetCCC()))
                    {
                        currentCountry = Parser.GetCCC();
                    }
                    // The mapping XML is embedded in this assembly. GetManifestResourceStream
                    // returns null when the resource is missing, in which case selection is
                    // skipped and filename stays empty.
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LordaRix.UserGuideFiles.xml"))
                    if (stream != null)
                    {
                        // The expected layout is a Regions root whose children each hold a
                        // CountryList with one element per country code, a FileList of file-name
                        // elements and a DefaultFile element. A region without CountryList or
                        // FileList throws, which ends selection through the catch below.
                        XmlReader reader = XmlReader.Create(stream);
                        XDocument xdoc = XDocument.Load(reader);
                        bool isCountryFound = false;
                        // Regions are scanned in document order. The first whose CountryList has
                        // an element named after the country code wins.
                        foreach (XElement el in xdoc.Element("Regions").Elements())
                        {
                            //find current country in country list
                            XElement countryElm = el.Element("CountryList").Element(currentCountry);

                            if (countryElm != null)
                            {
                                var fileList = el.Element("FileList").Elements();
                                string value = string.Empty;
                                //Get the current UI language
                                string currentCulture = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();

                                // With culture "fr-ca", an entry "userguide-fr-ca.html" is taken
                                // at once and stops the scan. Otherwise "userguide-ca.html" (last
                                // two characters) or "userguide-fr.html" (first two) is recorded.
                                foreach (XElement element in fileList)
                                {
                                    value = element.Value;
                                    //check for the entire language
                                    if (value == "userguide-" + currentCulture + ".html")
                                    {
                                        filename = value;
                                        break;
                                    }
                                    //check for the country code
                                    else if (value == "userguide-" + currentCulture.Substring(currentCulture.Length - 2) + ".html")
                                    {
                                        // A partial match does not break. A later partial match
                                        // overwrites it, and a full-culture match further down the
                                        // list still replaces it.
                                        filename = "userguide-" + currentCulture.Substring(currentCulture.Length - 2) + ".html";
                                    }
                                    //check for the language code
                                    else if (value == "userguide-" + currentCulture.Substring(0, 2) + ".html")
                                    {
                                        filename = "userguide-" + currentCulture.Substring(0, 2) + ".html";
                                    }
                                }

                                // When no entry fits the culture, the region's DefaultFile is
                                // used. If that element is missing, .Value throws and the catch
                                // leaves filename empty.
                                if (string.IsNullOrEmpty(filename))
                                {
                                    filename = el.Element("DefaultFile").Value;
                                }
                                // Only the first matching region is used; break leaves the outer
                                // loop.
                                isCountryFound = true;
                                break;
                            }
                        }
                        // A country present in no region falls back to index.html in the guide
                        // folder.
                        if (!isCountryFound)
                        {
                            filename = "index.html";
                        }
                        reader.Close();
                        stream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Selection errors are only logged; the method still builds a path from whatever
                // filename holds at that point.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UserGuide of LordaRix:" + ex.ToString());
            }
            filename = GetProgramFilesPath() + "\\IXVEVO\\Documentation\\platform_guides\\languages\\" + filename;
            if (File.Exists(filename))
            {
                // In .NET Framework, Process.Start with a bare file path uses the shell's file
                // association, so the HTML guide opens in the default handler for that file type.
                Process.Start(filename);
            }
            else
            {
                // A missing file, including the empty-name case, ends in the error window.
                ErrorWindow.SetErrorWindow();
            }
        }

        /// <summary>
        /// Returns a two-letter upper-case country code derived from the Nation value under the Geo
        /// key of the user hive named in the path. Every failure and every unlisted value give
        /// "US".
        /// </summary>
        public string GetOOBEUserLocation()
        {
            try
            {
                string nation;
                // If the key is missing, OpenSubKey returns null and the GetValue call throws into
                // the catch, returning "US". A non-string Nation value fails the cast the same
                // way.
                using (RegistryKey geoKey = Registry.Users.OpenSubKey("S-1-5-18\\Control Panel\\International\\Geo"))
                {
                    // GetValue returns null when Nation is absent. A switch on a null string
                    // matches no case and goes to default.
                    nation = (string)geoKey.GetValue("Nation");
                }
                // Matching is exact string comparison on the stored text, so a value with spaces
                // or leading zeros yields "US". C# requires case labels to be unique, so a mapping
                // that repeats an existing label will not compile.
                switch (nation)
                {
                    // Example: a Nation value of "3" returns "AF". The cases follow neither
                    // numeric nor alphabetical order, so find a mapping by searching for its
                    // value.
                    case "3":
                        return "AF";

                    case "6":
                        return "AL";

                    case "8":
                        return "AD";

                    case "9":
                        return "AO";

                    case "10":
                        return "AS";

                    case "10028789":
                        return "AX";

                    case "4":
                        return "DZ";

                    case "15":
                        return "AI";

                    case "2":
                        return "AG";

                    case "11":
                        return "AR";

                    case "7":
                        return "AM";

                    case "1":
                        return "AW";

                    case "12":
                        return "AU";

                    case "14":
                        return "AT";

                    case "5":
                        return "AZ";

                    case "19":
                        return "BW";

                    case "22":
                        return "BS";

                    case "17":
                        return "BH";

                    case "23":
                        return "BD";

                    case "18":
                        return "BB";

                    case "28":
                        return "BJ";

                    case "161832258":
                        return "BQ";

                    case "29":
                        return "BY";

                    case "21":
                        return "BE";

                    case "24":
                        return "BZ";

                    case "20":
                        return "BM";

                    case "26":
                        return "BO";

                    case "27":
                        return "MM";

                    case "25":
                        return "BA";

                    case "32":
                        return "BR";

                    case "34":
                        return "BT";

                    case "35":
                        return "BG";

                    case "37":
                        return "BN";

                    case "38":
                        return "BI";

                    case "40":
                        return "KH";

                    case "39":
                        return "CA";

                    case "41":
                        return "TD";

                    case "43":
                        return "CG";

                    case "44":
                        return "CD";

                    case "47":
                        return "KY";

                    case "46":
                        return "CL";

                    case "45":
                        return "CN";

                    case "49":
                        return "CM";

                    case "273":
                        return "CW";

                    case "50":
                        return "KM";

                    case "135":
                        return "CX";

                    case "48":
                        return "CC";

                    case "51":
                        return "CO";

                    case "58":
                        return "CK";

                    case "54":
                        return "CR";

                    case "55":
                        return "CF";

                    case "56":
                        return "CU";

                    case "57":
                        return "CV";

                    case "108":
                        return "HR";

                    case "59":
                        return "CY";

                    case "75":
                        return "CZ";

                    case "61":
                        return "DK";

                    case "62":
                        return "DJ";

                    case "63":
                        return "DM";

                    case "65":
                        return "DO";

                    case "66":
                        return "EC";

                    case "67":
                        return "EG";

                    case "69":
                        return "GQ";

                    case "71":
                        return "ER";

                    case "72":
                        return "SV";

                    case "73":
                        return "ET";

                    case "70":
                        return "EE";

                    case "78":
                        return "FJ";

                    case "77":
                        return "FI";

                    case "80":
                        return "FM";

                    case "81":
                        return "FO";

                    case "84":
                        return "FR";

                    case "76":
                        return "GF";

                    case "86":
                        return "GM";

                    case "87":
                        return "GA";

                    case "88":
                        return "GE";

                    // Another traced case: "94" returns "DE". Several codes sit far from their
                    // neighbours, so check the whole switch before adding a mapping.
                    case "94":
                        return "DE";

                    case "89":
                        return "GH";

                    case "98":
                        return "GR";

                    case "90":
                        return "GI";

                    case "91":
                        return "GD";

                    case "93":
                        return "GL";

                    case "96":
                        return "GP";

                    case "99":
                        return "GT";

                    case "100":
                        return "GN";

                    case "101":
                        return "GY";

                    case "103":
                        return "HT";

                    case "106":
                        return "HN";

                    case "104":
                        return "HK";

                    case "109":
                        return "HU";

                    case "110":
                        return "IS";

                    case "113":
                        return "IN";

                    case "114":
                        return "IO";

                    case "111":
                        return "ID";

                    case "116":
                        return "IR";

                    case "119":
                        return "CI";

                    case "121":
                        return "IQ";

                    case "68":
                        return "IE";

                    case "117":
                        return "IL";

                    case "118":
                        return "IT";

                    case "124":
                        return "JM";

                    case "122":
                        return "JP";

                    case "126":
                        return "JO";

                    case "137":
                        return "KZ";

                    case "129":
                        return "KE";

                    case "131":
                        return "KP";

                    case "133":
                        return "KI";

                    case "134":
                        return "KR";

                    case "136":
                        return "KW";

                    case "130":
                        return "KG";

                    case "138":
                        return "LA";

                    case "140":
                        return "LV";

                    case "139":
                        return "LB";

                    case "141":
                        return "LT";

                    case "142":
                        return "LR";

                    case "145":
                        return "LI";

                    case "146":
                        return "LS";

                    case "147":
                        return "LU";

                    case "148":
                        return "LY";

                    case "199":
                        return "MH";

                    case "151":
                        return "MO";

                    case "149":
                        return "MG";

                    case "167":
                        return "MY";

                    case "160":
                        return "MU";

                    case "165":
                        return "MV";

                    case "166":
                        return "MX";

                    case "152":
                        return "MD";

                    case "156":
                        return "MW";

                    case "158":
                        return "MC";

                    case "154":
                        return "MN";

                    case "155":
                        return "MS";

                    case "157":
                        return "ML";

                    case "159":
                        return "MA";

                    case "162":
                        return "MR";

                    case "163":
                        return "MT";

                    case "176":
                        return "NL";

                    case "168":
                        return "MZ";

                    case "169":
                        return "AN";

                    case "170":
                        return "NC";

                    case "178":
                        return "NP";

                    case "180":
                        return "NR";

                    case "183":
                        return "NZ";

                    case "182":
                        return "NI";

                    case "173":
                        return "NE";

                    case "175":
                        return "NG";

                    case "52":
                        return "MP";

                    case "177":
                        return "NO";

                    case "164":
                        return "OM";

                    case "190":
                        return "PK";

                    case "161498099":
                        return "PS";

                    case "192":
                        return "PA";

                    case "194":
                        return "PG";

                    case "185":
                        return "PY";

                    case "187":
                        return "PE";

                    case "195":
                        return "PW";

                    case "196":
                        return "GW";

                    case "201":
                        return "PH";

                    case "191":
                        return "PL";

                    case "193":
                        return "PT";

                    case "202":
                        return "PR";

                    case "197":
                        return "QA";

                    case "198":
                        return "RE";

                    case "200":
                        return "RO";

                    case "203":
                        return "RU";

                    case "204":
                        return "RW";

                    case "207":
                        return "KN";

                    case "208":
                        return "SC";

                    case "210":
                        return "SN";

                    case "214":
                        return "SM";

                    case "276":
                        return "SS";

                    case "30967":
                        return "SX";

                    case "218":
                        return "LC";

                    case "248":
                        return "VC";

                    case "259":
                        return "WS";

                    case "205":
                        return "SA";

                    case "215":
                        return "SG";

                    case "143":
                        return "SK";

                    case "212":
                        return "SI";

                    case "213":
                        return "SL";

                    case "30":
                        return "SB";

                    case "209":
                        return "ZA";

                    case "216":
                        return "SO";

                    case "217":
                        return "ES";

                    case "219":
                        return "SD";

                    case "42":
                        return "LK";

                    case "181":
                        return "SR";

                    case "220":
                        return "SJ";

                    case "221":
                        return "SE";

                    case "222":
                        return "SY";

                    case "223":
                        return "CH";

                    case "232":
                        return "TG";

                    case "237":
                        return "TW";

                    case "228":
                        return "TJ";

                    case "227":
                        return "TH";

                    case "7299303":
                        return "TL";

                    case "225":
                        return "TT";

                    case "231":
                        return "TO";

                    case "233":
                        return "ST";

                    case "234":
                        return "TN";

                    case "235":
                        return "TR";

                    case "236":
                        return "TV";

                    case "238":
                        return "TM";

                    case "239":
                        return "TZ";

                    case "229":
                        return "TC";

                    case "240":
                        return "UG";

                    case "241":
                        return "UA";

                    case "224":
                        return "AE";

                    case "242":
                        return "GB";

                    // "244" maps to "US", the same result as the default and the catch, so callers
                    // cannot tell this value apart from an unknown or unreadable one.
                    case "244":
                        return "US";

                    case "245":
                        return "BF";

                    case "246":
                        return "UY";

                    case "247":
                        return "UZ";

                    case "174":
                        return "VU";

                    case "206":
                        return "PM";

                    case "249":
                        return "VE";

                    case "251":
                        return "VN";

                    case "250":
                        return "VG";

                    case "252":
                        return "VI";

                    case "253":
                        return "VA";

                    case "254":
                        return "NA";

                    case "257":
                        return "EH";

                    case "260":
                        return "SZ";

                    case "261":
                        return "YE";

                    case "263":
                        return "ZM";

                    case "264":
                        return "ZW";

                    case "270":
                        return "ME";

                    case "271":
                        return "RS";

                    case "301":
                        return "AQ";

                    case "306":
                        return "BV";

                    case "315":
                        return "FK";

                    case "318":
                        return "PF";

                    case "319":
                        return "TF";

                    case "322":
                        return "GU";

                    case "324":
                        return "GG";

                    case "325":
                        return "HM";

                    case "328":
                        return "JE";

                    case "330":
                        return "MQ";

                    case "331":
                        return "YT";

                    case "335":
                        return "NU";

                    case "336":
                        return "NF";

                    case "339":
                        return "PN";

                    case "342":
                        return "GS";

                    case "343":
                        return "SH";

                    case "347":
                        return "TK";

                    case "352":
                        return "WF";

                    case "15126":
                        return "IM";

                    case "19618":
                        return "MK";

                    case "31706":
                        return "MF";

                    case "161832015":
                        return "BL";

                    case "161832256":
                        return "UM";

                    // Any value not listed, including a null Nation, returns "US".
                    default:
                        return "US";
                }
            }
            catch
            {
                // A missing key, a non-string value or any other registry error is reported as
                // "US" too, without logging.
                return "US";
            }
        }

    }
}
