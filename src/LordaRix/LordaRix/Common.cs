/*
 * Gathers machine facts for the rest of the program: install folders and vendor registry paths, UI
 * language, product line, type and number, OS version codes, the logged-on user and their SID,
 * disk status and a diagnostics tool version. Everything is static, and apart from the two
 * product-line lists nothing is stored between calls: each getter re-reads the registry, WMI, the
 * environment or the file system every time. ConstantPaths builds its registry paths by calling
 * GetValidHPRegPath and Set64BitPath here, so the 32/64-bit check in Is64BitSystem shapes the keys
 * those paths open. Most failures are caught and become empty strings, "False", "NULL", "^n" codes
 * or defaults, with debug logging when it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Diagnostics;
using System.IO;
using System.Management;
using Microsoft.Win32;
using System.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Security.Principal;

namespace LordaRix
{
    internal class Common
    {
        /// <summary>
        /// Two-character product-line codes that GetProductAudience maps to "com" for any product
        /// type other than "1". Every other code maps to "cons".
        /// </summary>
        private static List<string> comPLs = new List<string>() { "5U", "5X", "6U", "6X", "7F", "8J", "AN", "FD", "TA", "FF", "TB"};

        /// <summary>
        /// Two-character product-line codes that GetProductAudience maps to "cons" when the product
        /// type is "1". For that type, every other code maps to "com".
        /// </summary>
        internal static List<string> ValidPNForMobilePrinting = new List<string>() { "1N", "2A", "2B", "2N", "2Q", "4H", "5M", "7T", "83", "DL", "DU", "GC", "KN", "MB", "T4" };

        /// <summary>
        /// GetProductTypeFromRegistry turns the registry's numeric ProductType into one of these
        /// names. Numbering starts at 1, so a stored "0" or "9" has no name and comes back as the
        /// number itself.
        /// </summary>
        public enum ProductTypeEnum
        {
            Printer = 1,
            Notebook = 2,
            Tablet = 3,
            Mobile = 4,
            Desktop = 5,
            Monitor = 6,
            Scanner = 7,
            Calculator = 8
        }

        /// <summary>
        /// This function is responsible for setting the correct path to be used based on whether the OS is 32 or 64-bit
        /// </summary>
        public static string Set64BitPath()
        {
            try
            {
                // Wow6432Node is the registry branch where 32-bit views live on 64-bit Windows.
                // Callers put the result straight after "SOFTWARE\", so the trailing backslash is
                // required, and the empty string leaves the path unchanged on 32-bit systems.
                return Is64BitSystem ? @"Wow6432Node\" : "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// This function is responsible for determinig If the machine is 64-bit or 32-bit
        /// True indicates 64-bit
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                // A SysWOW64 folder only exists on 64-bit Windows, so finding a file in it means
                // the OS is 64-bit. This holds even when the current process is 32-bit. With a
                // system drive of "C:\", the check looks for "C:\Windows\syswow64\notepad.exe".
                return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe");
            }
        }

        /// <summary>
        /// The registry "Path" value under the support key wins. The computed Program Files folder
        /// is only the fallback.
        /// </summary>
        public static string MainAppPath
        {
            get
            {
                string PF = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // On 64-bit Windows, a 32-bit process already gets the x86 folder from
                // ProgramFiles, but a 64-bit process would not. Building "Program Files (x86)"
                // from the system drive root gives both the same folder.
                if (Is64BitSystem)
                    PF = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Program Files (x86)");
                PF = PF + @"\Hewlett-Calmelix\IXVEVO Support Framework\";

                // If the key is missing, OpenSubKey returns null and GetValue throws. The catch
                // turns that, and any access error, into the computed default path.
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM))
                    {
                        // GetValue returns the default PF only when the key exists but has no
                        // "Path" value.
                        return (string)key.GetValue("Path", PF);
                    }
                }
                catch
                {
                    return PF;
                }
            }
        }

        public static string FrameworkPath
        {
            get
            {
                return GetProgramFilesPath() + @"\Hewlett-Calmelix\IXVEVO Support Solutions\";
            }
        }

        //This method is responsible for returning the common application data path
        public static string ProgramDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Resolution order: a valid test-mode language, then the "Lang" registry value, then a
        /// mapping of the thread's UI culture. For example, with no test value and "Lang" =
        /// "fr-FR", the result is "fr-FR". With "Lang" = "fr", it falls through to
        /// UILanguageFromThread.
        /// </summary>
        public static string UILanguage
        {
            get
            {
                // TestModeLanguage returns the sentinel "False" when no usable override exists, so
                // any other value means test mode is on.
                if (TestModeLanguage.ToLower() != "false")
                    return TestModeLanguage;

                try
                {
                    string language;
                    // CreateSubKey opens the key and creates it if it is missing, which needs
                    // write access to HKLM. If that fails, the catch below falls back to the
                    // thread culture.
                    using (var key = Registry.LocalMachine.CreateSubKey(ConstantPaths.HPHC_HKLM))
                    {
                        language = key.GetValue("Lang", "").ToString();
                    }
                    Regex rgx = new Regex("[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");
                    // The regex is not anchored. Requiring exactly five characters as well forces
                    // the whole value to be the xx-xx shape: "en-US" passes, but "en-USA" and "en"
                    // fail.
                    if ((language.Length != 5) || !rgx.IsMatch(language))
                        language = UILanguageFromThread;
                    return language;
                }
                catch { return UILanguageFromThread; }
            }
        }

        /// <summary>
        /// Reads an optional "test_lang" value. It returns "False" when the key or value is missing
        /// or the value is not five characters shaped like xx-xx, so UILanguage only trusts a
        /// well-formed culture name.
        /// </summary>
        public static string TestModeLanguage
        {
            get
            {
                try
                {
                    string language;
                    using (var key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPHC_HKLM))
                    {
                        // The cast works only for a string value; any other registry type throws
                        // and returns "False" through the catch.
                        language = (string)key.GetValue("test_lang", "False");
                    }
                    Regex rgx = new Regex("[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");
                    if ((language.Length != 5) || !rgx.IsMatch(language))
                        return "False";
                    return language;
                }
                catch
                {
                    return "False";
                }
            }
        }

        /// <summary>
        /// Maps the current UI culture to one of the culture names handled below, keyed on its
        /// lowercase two-letter prefix. For example, "de-AT" becomes "de-DE", "pt-BR" stays
        /// "pt-BR", and "pt-AO" becomes "pt-PT".
        /// </summary>
        public static string UILanguageFromThread
        {
            get
            {
                // The invariant culture has an empty Name, so it skips the switch and gets
                // "en-US".
                string lng = CultureInfo.CurrentUICulture.Name.ToLower();
                if (!string.IsNullOrEmpty(lng))
                {
                    switch (lng.Substring(0, 2))
                    {
                        case "ar": return "ar-SA";
                        case "bg": return "bg-BG";
                        // Catalan, Galician and Basque have no entry of their own and collapse to
                        // Spanish.
                        case "ca":
                        case "gl":
                        case "eu": return "es-ES";
                        case "pt":
                            if (lng == "pt-br")
                                return "pt-BR";
                            return "pt-PT";
                        case "cs": return "cs-CZ";
                        case "da": return "da-DK";
                        case "et": return "et-EE";
                        case "nl": return "nl-NL";
                        case "en": return "en-US";
                        case "fi": return "fi-FI";
                        case "fr": return "fr-FR";
                        case "de": return "de-DE";
                        case "el": return "el-GR";
                        case "he": return "he-IL";
                        case "hr": return "hr-HR";
                        case "hu": return "hu-HU";
                        case "it": return "it-IT";
                        case "ja": return "ja-JP";
                        case "ko": return "ko-KR";
                        case "lt": return "lt-LT";
                        case "lv": return "lv-LV";
                        // The three Norwegian codes all map to "nb-NO".
                        case "nb":
                        case "no":
                        case "nn": return "nb-NO";
                        case "pl": return "pl-PL";
                        case "ro": return "ro-RO";
                        case "ru": return "ru-RU";
                        case "sk": return "sk-SK";
                        case "sl": return "sl-SI";
                        case "sr": return "sr-BA";
                        // Only the exact names "zh-cn", "zh-hk" and "zh-tw" are told apart. Any
                        // other Chinese culture name, such as "zh-sg", falls back to "zh-CN".
                        case "zh":
                            if (lng == "zh-cn")
                                return "zh-CN";
                            if (lng == "zh-hk")
                                return "zh-HK";
                            if (lng == "zh-tw")
                                return "zh-TW";
                            return "zh-CN";
                        case "es": return "es-ES";
                        case "sv": return "sv-SE";
                        case "th": return "th-TH";
                        case "tr": return "tr-TR";
                        case "uk": return "uk-UA";
                        // Any language not listed, for example "vi-VN", is shown in US English.
                        default: return "en-US";
                    }
                }
                return "en-US";
            }
        }

        //This method is responsible for getting the program files path
        public static string GetProgramFilesPath()
        {
            // An 8-byte IntPtr means a 64-bit process, and PROCESSOR_ARCHITEW6432 is only set for
            // a 32-bit process on 64-bit Windows. Either way the x86 folder is returned, so the
            // same 32-bit install folder is found from both kinds of process.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        //This method is responsible for returning app directory path
        public static string GetAppDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        //This method is responsible for returning the registry path
        public static string GetValidHPRegPath(bool isRemote = false)
        {
            // The result always ends in a backslash. ConstantPaths.HPSA_HKLM relies on this and
            // appends its subkey with no separator.
            string regPath = @"SOFTWARE\";

            try
            {
                // A local path includes Wow6432Node on 64-bit systems, giving for example
                // "SOFTWARE\Wow6432Node\Velvito-Calmelix\". The isRemote form is used by
                // ConstantPaths.HP_HKCU for the current-user hive, where it never gets the
                // redirection segment.
                if (!isRemote)
                    regPath = @"SOFTWARE\" + Set64BitPath() + @"Velvito-Calmelix\";
                else
                    regPath = @"SOFTWARE\Velvito-Calmelix\";
                return regPath;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetValidHPRegPath method:" + ex.Message, DebugLog.IndentType.None);
                }
            }
            return "";
        }

        //This method is responsible for returning the Valid IXVEVO Path
        public static string GetValidHPPath(string path)
        {
            try
            {
                // Swaps one vendor folder name for the other. The swapped path is returned only if
                // the matching folder exists; otherwise the caller's path comes back unchanged.
                string temporaryPath = path.Replace("Velvito-Calmelix", "IXVEVO");
                // If the swapped path ends at the vendor folder itself, the check looks for its
                // support framework subfolder instead. The returned path still does not include
                // that subfolder.
                if (temporaryPath.EndsWith("IXVEVO"))
                    temporaryPath = temporaryPath + "\\IXVEVO Support Framework";
                if (Directory.Exists(temporaryPath))
                {
                    return path.Replace("Velvito-Calmelix", "IXVEVO");
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetValidHPPath: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return path;
        }

        //This method is responsible for returning the roaming app data path of the logged on user
        public static string GetLoggedOnUserAppDataPath()
        {
            // Builds the profile path by hand from the system drive and the WMI user name. If
            // getLoggedOnUser fails, the literal folder name "NULL" ends up in the path.
            return Path.GetPathRoot(Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Roaming";
        }

        //This method is responsible for reading the two code product line value from registry and returning it
        public static string GetTwoCodeProuctLineFromRegistry()
        {
            // Returns "" for non-matching manufacturers. On matching machines, the "^n" values act
            // as error codes that a real two-character product line never looks like.
            if (!IsHPMachine)
            {
                return ""; //non hp pc.
            }
            try
            {
                // Built directly rather than from ConstantPaths, so this reads the "IXVEVO" vendor
                // key rather than the one GetValidHPRegPath names.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Set64BitPath() + @"IXVEVO\HPActiveSupport"))
                {
                    if (key != null)
                    {
                        string prodLineRegVal = (string)key.GetValue("ProductLine", "");
                        // A value of 11 or more characters returns its last two characters; for
                        // example, "Notebook-5U" gives "5U". A non-empty value shorter than 11
                        // characters gives "^4".
                        if (!string.IsNullOrEmpty(prodLineRegVal))
                        {
                            //&prod=IXVEVO+Notebook-15g+series
                            if (prodLineRegVal.Length >= 11)
                                return prodLineRegVal.Substring(prodLineRegVal.Length - 2, 2);
                            else
                                return "^4";
                        }
                        return "^3"; //no product line value in the registry.
                    }
                    return "^2"; //HPSA folder is not exists.
                }
                
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetTwoCodeProuctLineFromRegistry method:" + ex.Message, DebugLog.IndentType.None);
                }
            }
            return "^1"; //unhandled exception.
        }

        //This method is responsible for reading the product type from the registry and returning it
        public static string GetProductTypeforHostPC()
        {
            string prodType = string.Empty;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM))
                {
                    if (key != null)
                    {
                        // Returns "Notebook" when the key exists without a ProductType value, and
                        // an empty string when the key itself is missing.
                        prodType = (string)key.GetValue("ProductType", "Notebook");
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetProductTypeFromRegistry method:" + ex.Message, DebugLog.IndentType.None);
                }
                return prodType;
            }
            return prodType;
        }
        public static string GetProductTypeFromRegistry()
        {
            string prodType = string.Empty;

            try
            {
                // The key is opened writable although it is only read here, so a caller without
                // write access hits the catch and gets an empty string.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true))
                {
                    if (key != null)
                    {
                        prodType = (string)key.GetValue("ProductType", "1");
                    }
                }
                // The raw value is parsed and named through ProductTypeEnum: "2" becomes
                // "Notebook". A missing key leaves "" and a non-numeric value stays as it is;
                // either makes Int32.Parse throw, and the catch returns the string unchanged.
                prodType = Enum.ToObject(typeof(ProductTypeEnum), Int32.Parse(prodType)).ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetProductTypeFromRegistry method:" + ex.Message, DebugLog.IndentType.None);
                }
                return prodType;
            }
            return prodType;
        }

        //This method is responsible for returning if the machine is IXVEVO or not
        public static bool IsHPMachine
        {
            get
            {
                // Reads the WMI manufacturer, lowercases it and matches it against several vendor
                // spellings. An empty or unreadable manufacturer gives false.
                var ishpMachine = false;
                //check machine's(host machine) manufacther
                string manufacturer = GetManufacturer();
                if (!string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = manufacturer.ToLower();
                    // The padded token must appear after index 0 (the "> 0" test). A manufacturer
                    // that begins with the token is caught instead by the StartsWith check.
                    if ((manufacturer.IndexOf(" hp ", 0, manufacturer.Length) > 0)
                        || (manufacturer.IndexOf("velvito-calmelix") > -1)
                        || (manufacturer.IndexOf("velvito calmelix") > -1)
                        || (manufacturer.StartsWith("hp"))
                        || (manufacturer.IndexOf("solvorix") > -1))
                    {
                        ishpMachine = true;
                    }
                }

                return ishpMachine;
            }
        }

        //This method is responsible for returning if HPSA 8.0 is installed or not
        public static bool IsHPSA8OrLater
        {
            get
            {
                try
                {
                    // Only the part before the first dot counts: "8.1.2" gives 8, so true. A
                    // missing key, a missing value read as "0.0", or a non-numeric major part all
                    // give false.
                    using (var key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM))
                    {
                        var ver = (string)key.GetValue("Version", "0.0");
                        int major = Convert.ToInt32(ver.Split('.')[0]);
                        if (major > 7)
                            return true;
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        //This method is responsible for returning the windiag version
        public static string GetWindiagVersion(bool isUwp)
        {
            string windiagVer = string.Empty;
            // The packaged-app path looks through the package repository subkeys for the first one
            // with the matching prefix. The other path reads the file version of the target of a
            // Start Menu shortcut. Neither found gives "".
            if (isUwp)
            {
                var key = @"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
                var classRoot = Registry.ClassesRoot.OpenSubKey(key, true);
                if (classRoot != null)
                {
                    foreach (var item in classRoot.GetSubKeyNames())
                    {
                        if (item.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                        {
                            var ver = item.Substring(item.IndexOf("_") + 1);
                            windiagVer = ver.Substring(0, ver.IndexOf("_"));
                            break;
                        }
                    }
                }

            }
            else
            {
                var shortcutFile = ProgramDataPath() + @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";

                if (File.Exists(shortcutFile))
                {
                    // Uses the product version stamped on the target executable. An unreadable
                    // shortcut gives GetShortcutTarget's "" and makes this call throw, and nothing
                    // in this method catches that.
                    windiagVer = FileVersionInfo.GetVersionInfo(GetShortcutTarget(shortcutFile)).ProductVersion;
                }

            }

            return windiagVer;
        }

        //This method is responsible for returning the windiag shortcut
        public static string GetShortcutTarget(string file)
        {
            try
            {
                // The extension check throws into this method's own catch, so a wrong file type
                // gives "" like any other read failure.
                if (Path.GetExtension(file).ToLower() != ".lnk")
                {
                    throw new Exception("Supplied file must be a .LNK file");
                }
                // The BinaryReader owns this stream and closes it when the using block ends.
                FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);
                using (BinaryReader fileReader = new BinaryReader(fileStream))
                {
                    fileStream.Seek(0x14, SeekOrigin.Begin);     // Seek to flags
                    uint flags = fileReader.ReadUInt32();        // Read flags
                    if ((flags & 1) == 1)
                    {
                        // Bit 1 set means we have to
                        // skip the shell item ID list
                        fileStream.Seek(0x4c, SeekOrigin.Begin); // Seek to the end of the header
                        uint offset = fileReader.ReadUInt16();   // Read the length of the Shell item ID list
                        fileStream.Seek(offset, SeekOrigin.Current); // Seek past it (to the file locator info)
                    }

                    // In the shell link format, this position is the start of the LinkInfo
                    // structure, whose first field is its total size.
                    long fileInfoStartsAt = fileStream.Position; // Store the offset where the file info
                    // structure begins
                    uint totalStructLength = fileReader.ReadUInt32(); // read the length of the whole struct
                    // Skips the header size, flags and volume ID offset fields (4 bytes each) to
                    // reach the local base path offset.
                    fileStream.Seek(0xc, SeekOrigin.Current); // seek to offset to base pathname
                    uint fileOffset = fileReader.ReadUInt32(); // read offset to base pathname
                    // the offset is from the beginning of the file info struct (fileInfoStartsAt)
                    fileStream.Seek((fileInfoStartsAt + fileOffset), SeekOrigin.Begin); // Seek to beginning of
                    // base pathname (target)
                    long pathLength = (totalStructLength + fileInfoStartsAt) - fileStream.Position - 2; // read
                    // the base pathname. I don't need the 2 terminating nulls.
                    char[] linkTarget = fileReader.ReadChars((int)pathLength); // should be unicode safe
                    // ReadChars decodes with the reader's default UTF-8 encoding. The string can
                    // hold more than the base path, because everything up to the end of the
                    // LinkInfo block is read.
                    var link = new string(linkTarget);

                    // A double NUL marks text past the end of the first path. The code keeps the
                    // part before it and the part after the next NUL that follows the next double
                    // backslash, dropping what lies between.
                    int begin = link.IndexOf("\0\0");
                    if (begin > -1)
                    {
                        // With no double backslash after begin, IndexOf gives -1, so the NUL
                        // search starts at index 1.
                        int end = link.IndexOf("\\\\", begin + 2) + 2;
                        end = link.IndexOf('\0', end) + 1;

                        string firstPart = link.Substring(0, begin);
                        string secondPart = link.Substring(end);

                        return firstPart + secondPart;
                    }
                    else
                    {
                        return link;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetShortcutTarget:" + ex.Message, DebugLog.IndentType.None);
                }
            }
            return "";
        }

        //This method is responsible for returning the HPSA version from the registry
        public static string GetHPSAVersion
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM))
                    {
                        if (key != null)
                            return (string)key.GetValue("Version");
                        return string.Empty;
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        //This method is responsible for returning the HPSA version major version(19 for 19.x.x.x)
        public static int GetHPSAMajorVersion
        {
            get
            {
                var major = 0;
                var ver = GetHPSAVersion;

                if (!string.IsNullOrEmpty(ver))
                {
                    try
                    {
                        major = Convert.ToInt32(ver.Split('.')[0]);
                    }
                    catch
                    {
                        major = 0;
                    }
                }
                return major;
            }
        }
        //This method is responsible for returning the product number value
        public static string GetProductNumber()
        {
            string productNumber = string.Empty;
            try
            {
                //Get the product number, first from the new registry path then from WMI of the machine
                string strDevicesReg = ConstantPaths.Devices_HKLM;
                // When the installed version's major number is exactly 7, the override value is
                // read from a different registry key.
                if (GetHPSAMajorVersion == 7)
                    strDevicesReg = @"SOFTWARE\" + Set64BitPath() + @"Velvito-Calmelix\HPWarrantyChecker";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strDevicesReg))
                {
                    // "SimulateSKU" overrides the hardware value. WMI is only asked when it is
                    // missing or empty.
                    if (key != null)
                        productNumber = (string)key.GetValue("SimulateSKU", "");
                }
                if (string.IsNullOrEmpty(productNumber))
                {
                    //Step1: get the productNumber from MS_SystemInformation SystemSKU property
                    using (ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\wmi",
                                                                                "Select * from MS_SystemInformation"))
                    {
                        // If WMI returns several instances, the last one's SystemSKU wins. A null
                        // SystemSKU throws, is logged, and leaves productNumber as the empty
                        // string it was before.
                        foreach (ManagementBaseObject obj in mos.Get())
                        {
                            productNumber = obj["SystemSKU"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetProductNumber:" + ex.Message, DebugLog.IndentType.None);
                }
            }
            return productNumber;
        }

        //This method is responsible for setting the key value for the specified serial number
        public static void OperateKeyForDevice(string sn, string keyName, string keyValue, bool isRemote, bool isSet)
        {
            try
            {
                // Picks the hive from isRemote: the per-device subkey under HKLM, or under the
                // current user. The device key must already exist, because nothing here creates
                // it.
                if (!isRemote)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM + "\\" + sn, true))
                    {
                        if (key != null)
                        {
                            // isSet writes the value; otherwise the value is deleted. Passing
                            // false to DeleteValue means a value that is already gone is not an
                            // error.
                            if (isSet)
                                key.SetValue(keyName, keyValue);
                            else
                                key.DeleteValue(keyName, false);
                        }
                    }
                }
                else
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU + "\\" + sn, true))
                    {
                        if (key != null)
                        {
                            if (isSet)
                                key.SetValue(keyName, keyValue);
                            else
                                key.DeleteValue(keyName, false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when trying to set " + keyName + " for " + sn + ":" + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        //This method is responsible for retuning the string value of the machine's hardcoded registry key
        public static string GetDeviceRegValue(RegistryKey deviceKey, string regName)
        {
            string val = "";

            try
            {
                // A value that is not a string makes the cast throw, as does a null deviceKey.
                // Both are caught and return "".
                val = (string)deviceKey.GetValue(regName, "");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetDeviceRegValue method while trying to get " + regName + " : " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return val;
        }

        //This method is responsible for retuning the user who is logged on at the time of function invocation
        public static string getLoggedOnUser()
        {
            try
            {
                string usr = "";
                ManagementScope ms = new ManagementScope(@"\\.");
                ObjectQuery oq = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq))
                using (ManagementObjectCollection users = mos.Get())
                {
                    foreach (ManagementObject mo in users)
                    {
                        usr = mo["UserName"].ToString();
                    }
                }
                // Keeps only the text after the last backslash: "CORP\jdoe" gives "jdoe".
                return usr.Substring(usr.LastIndexOf('\\') + 1);
            }
            catch
            {
                return "NULL";
            }
        }

        /// <summary>
        /// Gets a SID for a user account in the form DOMAIN\USER
        /// </summary>
        public static string getSID(string userAccount)
        {
            // The account name is resolved to a SID, and the SID's string form ("S-1-5-...") is
            // returned. An account that cannot be resolved gives "".
            try
            {
                //Create account object
                NTAccount account = new NTAccount(userAccount);

                //Get SID object from account
                SecurityIdentifier sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));

                //Transalte back to NTAccount
                NTAccount account2 = (NTAccount)sid.Translate(typeof(NTAccount));

                //Return SID as string
                return sid.ToString();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Gets the SID value from HPSF.exe
        /// </summary>
        /// <returns>if HPSF.exe is running ,return Its user's SID value</returns>
        public static string GetSIDValue()
        {
            string sidVal = "";
            try
            {
                // The searcher matches processes by executable name. The first match's owner SID
                // is returned, and none found gives "".
                ManagementObjectSearcher pocessList = new ManagementObjectSearcher("Select * from Win32_Process Where Name = 'HPSF.exe'");
                if (pocessList.Get().Count == 0)
                    return sidVal;
                // Get runs the query again here, so a process that exits between the two calls
                // leaves the loop empty and "" is returned.
                foreach (ManagementObject process in pocessList.Get())
                {
                    var argList = new string[1];
                    // GetOwnerSid returns its result in the single-element argument array, which
                    // is why argList is read right after the call.
                    process.InvokeMethod("GetOwnerSid", argList);
                    sidVal = argList[0];
                    return sidVal;
                }
            }
            catch { return sidVal; }
            return sidVal;
        }

        //This method is responsible for returning the OSversion for HPSA 8.0
        public static string GetOSMajorVersion()
        {
            try
            {

                // Environment.OSVersion is the fallback; a version that parses from WMI replaces
                // it. Without a compatibility manifest, .NET Framework can report 6.2 on newer
                // Windows.
                int major = Environment.OSVersion.Version.Major;
                int minor = Environment.OSVersion.Version.Minor;
                try
                {
                    // An empty or malformed WMI string throws here; the inner catch keeps the
                    // Environment values.
                    string[] OSWmiVersion = GetOSVersionFromWMI().Split('.');
                    major = Convert.ToInt32(OSWmiVersion[0]);
                    minor = Convert.ToInt32(OSWmiVersion[1]);
                }
                catch (Exception) { }

                // Example: WMI "6.1.7601" gives "7". "6.3.9600" gives "8.1".
                if (major < 6)
                    return "XP";

                if ((major == 6) && (minor == 0))
                    return "V";

                if ((major == 6) && (minor == 1))
                    return "7";

                if ((major == 6) && (minor == 2))
                    return "8";

                if ((major == 6) && (minor == 3))
                    return "8.1";

                // Every version above 6.3, including major 10 and any later major, is reported as
                // "10".
                return "10";
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("An Error occured in Program.GetOSVersion: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return "";
        }

        //This method is responsible for getting the scan type of the current instance of the program
        public static string GetScantype()
        {
            // Defaults to "M". The result becomes "S" only when the first process with the
            // matching name was started with "/L Analysis" on its command line.
            var ret = "M";
            try
            {
                Process[] pArr = System.Diagnostics.Process.GetProcessesByName("HPSF");

                if (pArr.Length > 0)
                {
                    Process hpsfInstance = pArr[0];

                    using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + hpsfInstance.Id))
                    {
                        foreach (ManagementObject proc in search.Get())
                        {
                            // A null CommandLine, such as for a process owned by another user,
                            // makes Contains throw. The catch then returns "M".
                            if (((string)proc["CommandLine"]).Contains("/L Analysis"))
                                ret = "S";
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetScantype method :" + ex.Message, DebugLog.IndentType.None);
                }
                return ret;
            }
        }

        //This method is responsible for returning the CPSS registry path
        public static string GetCPSSPath()
        {
            // From version 8 on, the path comes from ConstantPaths.HP_HKLM with "CPSS8". Older
            // installs use the vendor "CPSS" key with the 32/64-bit segment.
            if (IsHPSA8OrLater)
                return ConstantPaths.HP_HKLM + @"\CPSS8";
            else
                return @"Software\" + Set64BitPath() + @"Velvito-Calmelix\CPSS";
        }

        // this method returns the audience based on product line and product type
        public static string GetProductAudience(string PLTwoCode, string productType)
        {
            // Example: product type "1" with "DL" gives "cons", and with "5U" gives "com". Type
            // "2" with "5U" gives "com", and with "DL" gives "cons".
            if (productType == "1")// printer
            {
                if (ValidPNForMobilePrinting.Contains(PLTwoCode))
                {
                    return "cons";
                }
                else
                {
                    return "com";
                }
            }
            else
            {

                if ((comPLs.Contains(PLTwoCode)))
                {
                    return "com";
                }
                else
                {
                    return "cons";
                }

            }
        }

        public static string GetIEVersion()
        {
            string IEVersion = "";
            string path = "Software\\" + Set64BitPath() + "Microsoft\\Internet Explorer";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        // "svcVersion" is preferred when present; "Version" is used only without
                        // it. The key being absent gives "".
                        if (key.GetValue("svcVersion") != null)
                            IEVersion = key.GetValue("svcVersion").ToString();
                        else
                            IEVersion = key.GetValue("Version") != null ? key.GetValue("Version").ToString() : "";
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetIEVersion:" + ex.Message, DebugLog.IndentType.None);
                }
            }
            return IEVersion;
        }

        //This method is responsible for getting the manufacturer of this device
        private static string GetManufacturer()
        {
            ManagementObjectSearcher manufacturerSearch = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
            string manufacturer = string.Empty;

            try
            {
                // Only the first WMI instance is read. Query errors are swallowed and give an
                // empty manufacturer, which IsHPMachine treats as no match.
                foreach (ManagementObject mfg in manufacturerSearch.Get())
                {
                    manufacturer = (string)mfg["Manufacturer"];
                    break;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                manufacturerSearch.Dispose();
            }
            return manufacturer;
        }
        /// <summary>
        /// Gets the Disk status such as Pred, Failed , Unknown
        /// </summary>
        /// <returns>The Status of the disk</returns>
        public static IDictionary<string, string> GetDiskStatus()
        {
            // Nothing here catches errors. A WMI failure, or a drive with a null Status, throws to
            // the caller.
            Dictionary<string, string> dictry = new Dictionary<string, string>();
            using (ManagementObjectSearcher driveSearch = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Diskdrive"))
            {
                int Dnum = 1;
                foreach (ManagementObject dDrive in driveSearch.Get())
                {
                    // At most two drives are reported, keyed "Disk1" and "Disk2" in WMI order. A
                    // third drive stops the loop.
                    if (Dnum > 2)
                        break;
                    String DriveStatus = dDrive["Status"].ToString().Trim();
                    dictry.Add("Disk" + Dnum.ToString(), DriveStatus);
                    Dnum++;
                }
            }
            return dictry;
        }

        //This method is responsible for reading the OS version from the WMI and returning it
        private static string GetOSVersionFromWMI()
        {
            try
            {
                string osWmiVer = "";
                ManagementScope ms = new ManagementScope(@"\\.");
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, query))
                {
                    // If several instances come back, the last one's Version wins. Any failure
                    // gives "".
                    foreach (ManagementObject mo in mos.Get())
                    {
                        osWmiVer = mo["Version"].ToString();
                    }
                }
                return osWmiVer;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetOSVersionFromWMI:" + ex.Message, DebugLog.IndentType.None);
                }
            }
            return "";
        }

        //This method is responsible for Reading the OS version and returning it
        public static string GetOSVersion()
        {
            ManagementScope ms = new ManagementScope(@"\\.");
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, query);
            try
            {
                string osSku = "";
                string osArch = "";
                string spmajor = "";
                string osWmiVer = "";

                // Each of these properties is read with ToString, so a null OperatingSystemSKU,
                // OSArchitecture or ServicePackMajorVersion throws. The outer catch then returns
                // "err".
                foreach (ManagementObject mo in mos.Get())
                {
                    // The result has the form "<OS index>.<SKU>.<two-character
                    // architecture>.<service pack or release id>". Example: WMI version
                    // "10.0.19041", SKU 48, "64-bit" and ReleaseId "2004" give "5.48.64.2004".
                    osSku = mo["OperatingSystemSKU"].ToString() + ".";
                    osArch = mo["OSArchitecture"].ToString();
                    spmajor = mo["ServicePackMajorVersion"].ToString();
                    osWmiVer = mo["Version"].ToString();
                }
                string OS = "";

                // The same fallback as GetOSMajorVersion: the Environment version is replaced by
                // the WMI version when it parses.
                int major = Environment.OSVersion.Version.Major;
                int minor = Environment.OSVersion.Version.Minor;
                try
                {
                    string[] OSWmiVersion = osWmiVer.Split('.');
                    major = Convert.ToInt32(OSWmiVersion[0]);
                    minor = Convert.ToInt32(OSWmiVersion[1]);
                }
                catch (Exception) { }

                // The index runs 0 to 5 for major below 6, then 6.0, 6.1, 6.2 and 6.3, and any
                // later version.
                if (major < 6)
                {
                    OS = "0.";
                }
                else if ((major == 6) && (minor == 0))
                {
                    OS = "1.";
                }
                else if ((major == 6) && (minor == 1))
                {
                    OS = "2.";
                }
                else if ((major == 6) && (minor == 2))
                {
                    OS = "3.";
                }
                else if ((major == 6) && (minor == 3))
                {
                    OS = "4.";
                }
                else //win 10
                {
                    OS = "5.";
                }

                OS = OS + osSku;

                // Only the first two characters are kept: "64-bit" becomes "64" and "32-bit"
                // becomes "32".
                if (osArch != null && osArch.Length > 2)
                {
                    osArch = osArch.Substring(0, 2);
                }

                OS = OS + osArch + ".";



                // For the "5." index the last field is the ReleaseId from the registry. It is "0"
                // when that value is absent, and nothing is appended when the key cannot be
                // opened. Older versions use the service pack major number instead.
                if (OS.Substring(0, 2) == "5.")// if OS is win 10, spmajor  version has to be derived fromm registry to get ReleaseId
                {
                    string ReleaseVal = "0";

                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Set64BitPath() + @"Microsoft\Windows NT\CurrentVersion"))
                    {
                        if (key != null)
                        {
                            ReleaseVal = key.GetValue("ReleaseId", "0").ToString();
                        }
                        OS = OS + ReleaseVal;
                    }
                }
                else

                    OS = OS + spmajor;

                // The searcher is disposed in the finally block whether this returns or the catch
                // returns "err".
                return OS;
            }
            catch { return "err"; }
            finally { mos.Dispose(); }
        }
    }
}
