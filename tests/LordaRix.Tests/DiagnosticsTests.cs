using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Xunit;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>
    /// The silent battery and disk diagnostics, and the battery records they rest on. The windiag shortcut lies
    /// under the machine's ProgramData (/usr/share under Mono) and the direct calls use this process's registry
    /// and ProgramData, so these tests share one collection.
    /// </summary>
    [Collection("Machine-wide files")]
    public class DiagnosticsTests : IDisposable
    {
        /// <summary>
        /// The shortcut lies under the machine-wide ProgramData rather than a test machine's root,
        /// so every test that writes it belongs to the shared collection, and Dispose removes it
        /// after each test.
        /// </summary>
        static readonly string Shortcut = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
        static readonly Assembly Program = typeof(ConstantPaths).Assembly;
        /// <summary>
        /// Invariant yyyyMMdd, the date form the battery values and battery history are compared
        /// against.
        /// </summary>
        static string Today => DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        public void Dispose()
        {
            File.Delete(Shortcut);
        }

        [Fact]
        public void BatteryTestReadsEachBatteryThenStartsTheBatteryCheck()
        {
            // laptop batteries of 45.6 Wh (4 Ah at 11.4 V) and 50 Wh: capacities above 32767 mWh
            using (var machine = DiagnosticsMachine(("BAT0", "charge", 4000000, 3480000), ("BAT1", "energy", 50000000, 40000000)))
            {
                machine.Run("/launchhphwdiagbatterytest");

                // The tools record their starts in DIAG_LOG, and the battery check starts with /s.
                Assert.Equal(new[] { "HPBC.exe /s" }, DiagLog(machine));
                string log = File.ReadAllText(machine.DebugLogFile);
                // The full value over the design value gives 3480000 / 4000000 = 87%. The second
                // battery reports energy files instead, giving 40000000 / 50000000 = 80%.
                Assert.Contains("Battery1 : Pack-BAT0,87%,BAT0", log);
                Assert.Contains("Battery2 : Pack-BAT1,80%,BAT1", log);
            }
        }

        [Fact]
        public void BatteryTestAndShortDstRunBothToolsAndSkipTheBatteryCheckWithoutBattery()
        {
            using (var machine = DiagnosticsMachine(("BAT0", "charge", 4000000, 3000000)))
            using (var noBattery = DiagnosticsMachine())
            {
                // HPSA 8 and later (here 10) keep the utilities library in Shared\Net4.5
                machine.SetValue(HKLM, @"SOFTWARE\Velvito-Calmelix\HPActiveSupport", "Version", "10.1.2.3");
                string programFiles = machine.Environment["ProgramFiles(x86)"];
                // The library exists only in Net4.5, so the job finds it only by choosing that
                // folder for version 10.
                File.Move(programFiles + @"\HP\Shared\Interop.hputilsLib.dll", programFiles + @"\HP\Shared\Net4.5\Interop.hputilsLib.dll");

                machine.Run("/launchhphwdiagbatterytestandshortdst");
                // This machine has only the AC supply, with no battery folder.
                noBattery.Run("/launchhphwdiagbatterytestandshortdst");

                // The battery check runs before the short DST.
                Assert.Equal(new[] { "HPBC.exe /s", "HpHwDiagA.exe -shortdst" }, DiagLog(machine));
                // Without a battery the check is skipped, but the short DST still runs and the log
                // records the missing data.
                Assert.Equal(new[] { "HpHwDiagA.exe -shortdst" }, DiagLog(noBattery));
                Assert.Contains("Error: Battery 1 no data.", File.ReadAllText(noBattery.DebugLogFile));
            }
        }

        [Fact]
        public void ShortDstStartsTheWindiagTheShortcutPointsTo()
        {
            using (var machine = DiagnosticsMachine())
            {
                // A real windiag under the machine root. WriteShortcut below replaces the shortcut
                // DiagnosticsMachine wrote.
                string windiag = Path.Combine(machine.Root, "windiag", "HpHwDiag.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(windiag));
                File.Copy(Path.Combine(ProgramFolder, "DiagTool.exe"), windiag);
                WriteShortcut(windiag);

                machine.Run("/launchhphwdiagshortdst");

                // The log names HpHwDiag.exe, not the HpHwDiagA.exe that is also installed, so the
                // shortcut's target is the one started.
                Assert.Equal(new[] { "HpHwDiag.exe -shortdst" }, DiagLog(machine));
            }
        }

        [Fact]
        public void BatteryCheckValuesReplaceThePreviousBatteries()
        {
            using (new MachineKey(ConstantPaths.Devices_HKLM))
            {
                // The second battery comes from an earlier check. A check that reports one battery
                // must remove it.
                Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true).SetValue("Bc2", "55");
                Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true).SetValue("Battery2Sn", "OLD");

                CallParser("SaveBatteryCheckValue", Capacities(("CT-A", "87", "SN-A")));

                RegistryKey devices = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM);
                // GetValue gives null for a missing value, so null shows that Bc2 and Battery2Sn
                // were deleted.
                Assert.Equal(new object[] { "87", Today, "SN-A", null, null }, new[] { "Bc1", "Bc1Date", "Battery1Sn", "Bc2", "Battery2Sn" }.Select(n => devices.GetValue(n)));
            }
        }

        [Fact]
        public void BatteryHistoryAddsNewBatteriesAndDaysAndUpdatesToday()
        {
            string folder = ConstantPaths.Device_ProgramData;
            string file = folder + @"\BatteryHistory.json";
            // BuildBatteryHistory may create the folder. The finally block removes the folder only
            // if it did not exist before.
            bool folderExisted = Directory.Exists(folder);
            try
            {
                File.Delete(file);
                CallParser("BuildBatteryHistory", Capacities(("CT-A", "90", "SN-A")));
                // The first call creates the file with one entry.
                Assert.Equal("CT-A:" + Today + "=90", History(file));

                CallParser("BuildBatteryHistory", Capacities(("CT-A", "88", "SN-A"), ("CT-B", "99", "SN-B")));
                // On the same day CT-A's value is replaced (90 becomes 88) rather than appended,
                // and CT-B is added.
                Assert.Equal("CT-A:" + Today + "=88 CT-B:" + Today + "=99", History(file));

                // The dates move to an earlier day, so the next call sees a new day.
                File.WriteAllText(file, File.ReadAllText(file).Replace(Today, "20200101"));
                CallParser("BuildBatteryHistory", Capacities(("CT-B", "97", "SN-B")));
                // CT-B gets a second dated value. CT-A, missing from this call, keeps its history.
                Assert.Equal("CT-A:20200101=88 CT-B:20200101=99," + Today + "=97", History(file));
            }
            finally
            {
                File.Delete(file);
                if (!folderExisted && Directory.Exists(folder))
                {
                    Directory.Delete(folder);
                }
            }
        }

        [Fact]
        public void BatteryCheckResultsAndSimulatedEventsBecomeAttributes()
        {
            string bcrOut = Path.Combine(Path.GetTempPath(), "BCROut-" + Guid.NewGuid().ToString("N") + ".xml");
            // The first battery gives its values as child elements and the second as attributes.
            // Both forms must come out as the same attributes.
            File.WriteAllText(bcrOut, "<BatteryCheck><Battery instance=\"0\" FailureID=\"OK\"><ResultCode>0h</ResultCode><SerialNumber>SN-A</SerialNumber></Battery>"
                + "<Battery instance=\"1\" FailureID=\"X7\" ResultCode=\"41h\" SerialNumber=\"SN-B\" /></BatteryCheck>");
            string simulated = @"SOFTWARE\HP\HPActiveSupport\Devices\SimulateEvents\Storage\0";
            try
            {
                using (new MachineKey(simulated))
                {
                    Registry.LocalMachine.OpenSubKey(simulated, true).SetValue("z0", "3");
                    Registry.LocalMachine.OpenSubKey(simulated, true).SetValue("z31", "0");
                    // With false the simulated values come back as one record. With true the
                    // result is empty.
                    Assert.Equal(new[] { "z0=3 z31=0" }, CallEventRecords("GetSimulateCEEmentAttributes", false).Select(Join));
                    Assert.Empty(CallEventRecords("GetSimulateCEEmentAttributes", true));
                }
                Assert.Equal(new[] { "FailureID=OK instance=0 ResultCode=0h SerialNumber=SN-A", "FailureID=X7 instance=1 ResultCode=41h SerialNumber=SN-B" },
                    CallEventRecords("GetBCROutAttributes", bcrOut).Select(Join));
                // A missing file gives an empty list instead of an exception.
                Assert.Empty(CallEventRecords("GetBCROutAttributes", bcrOut + ".missing"));
            }
            finally
            {
                File.Delete(bcrOut);
            }
        }

        /// <summary>
        /// A machine with the windiag shortcut, the diagnostics tools and the utilities library installed under
        /// ProgramFiles(x86), and the batteries (name, charge or energy, design and last full values) in its power_supply folder.
        /// </summary>
        static LordaRixMachine DiagnosticsMachine(params (string name, string kind, int design, int full)[] batteries)
        {
            var machine = new LordaRixMachine();
            string programFiles = Path.Combine(machine.Root, "pf");
            string supplies = Path.Combine(machine.Root, "power_supply");
            // ProgramFiles(x86) points into this machine's root, so installs never touch the real
            // folders.
            machine.Environment["ProgramFiles(x86)"] = programFiles;
            machine.Environment["HPUTILS_POWER_SUPPLY"] = supplies;
            // The tools append their name and arguments to this file, and DiagLog reads it back.
            machine.Environment["DIAG_LOG"] = Path.Combine(machine.Root, "diag.log");
            Install(programFiles + @"\HP\Shared\Interop.hputilsLib.dll", "Interop.hputilsLib.dll");
            Install(programFiles + @"\HP\HpHwDiag\HpHwDiagA.exe", "DiagTool.exe");
            Install(programFiles + @"\Velvito-Packard\HP Support Framework\Resources\HPBatteryCheck\HPBC.exe", "DiagTool.exe");
            // An AC supply of type Mains is always present, so a machine without batteries still
            // has a supply that is not a battery.
            WriteSupply(supplies, "AC", ("type", "Mains"));
            foreach (var battery in batteries)
            {
                // voltage_min_design is 11400000 (11.4 V), which turns a charge value into energy.
                WriteSupply(supplies, battery.name, ("type", "Battery"), ("model_name", "Pack"), ("serial_number", battery.name), ("voltage_min_design", "11400000"),
                    (battery.kind + "_full_design", battery.design.ToString()), (battery.kind + "_full", battery.full.ToString()));
            }
            // A drive-letter target. Tests that need a startable windiag overwrite this shortcut.
            WriteShortcut(@"C:\Program Files (x86)\HP\HpHwDiag\HpHwDiag.exe");
            return machine;
        }

        /// <summary>Puts the built stand-in at a Windows path: once as the one file name that file APIs see, once in the folders a process start maps it to.</summary>
        static void Install(string windowsPath, string standIn)
        {
            string source = Path.Combine(ProgramFolder, standIn);
            // On Unix a backslash is an ordinary file name character. The Windows path as written
            // is one file name in the working folder, and with slashes it becomes nested folders
            // from /.
            string folders = windowsPath.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(folders));
            File.Copy(source, folders);
            File.Copy(source, windowsPath);
        }

        static void WriteSupply(string supplies, string name, params (string file, string value)[] files)
        {
            Directory.CreateDirectory(Path.Combine(supplies, name));
            foreach (var f in files)
            {
                // One file per property, holding the value followed by a newline.
                File.WriteAllText(Path.Combine(supplies, name, f.file), f.value + "\n");
            }
        }

        /// <summary>A Windows shortcut (.lnk) whose link info names the target as local base path.</summary>
        static void WriteShortcut(string target)
        {
            // Two NUL bytes end the local base path and the empty common path suffix that follows
            // it.
            byte[] path = Encoding.ASCII.GetBytes(target + "\0\0");
            var lnk = new BinaryWriter(new MemoryStream());
            lnk.Write(0x4C);
            lnk.Write(new byte[16]);
            lnk.Write(3); // HasLinkTargetIDList, HasLinkInfo
            // 4 + 16 + 4 = 0x18 bytes are written so far. Zeros fill the header up to 0x4C.
            lnk.Write(new byte[0x4C - 0x18]);
            lnk.Write((short)0); // empty ID list
            // Seven fields of 4 bytes make the 0x1C header, so the path starts right after it. A
            // 60-byte path gives a size of 0x1C + 60 = 88.
            foreach (int field in new[] { 0x1C + path.Length, 0x1C, 1, 0, 0x1C, 0, 0 })
            {
                lnk.Write(field); // LinkInfo: size, header size, flags, VolumeID and LocalBasePath offsets, ...
            }
            lnk.Write(path);
            File.WriteAllBytes(Shortcut, ((MemoryStream)lnk.BaseStream).ToArray());
        }

        static string[] DiagLog(LordaRixMachine machine)
        {
            string log = machine.Environment["DIAG_LOG"];
            // A missing log means no tool started.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        static Dictionary<string, CapacityInfo> Capacities(params (string ctLabel, string capacity, string serialNumber)[] batteries)
        {
            // Keys are the CT labels. ToDictionary throws on a repeated label.
            return batteries.ToDictionary(b => b.ctLabel, b => new CapacityInfo { Capacity = b.capacity, SerialNumber = b.serialNumber });
        }

        static string History(string file)
        {
            var history = IXVEVO.SupportAssistant.Engine.Utils.SerializeUtil.Deserialize<BatteryHistory>(File.ReadAllText(file));
            // The form is "CT-A:20200101=88,20240102=90", with one label per battery and its dated
            // values joined by commas.
            return string.Join(" ", history.Batteries.Select(b => b.CTLabel + ":" + string.Join(",", b.ChargeCapacity.Select(c => c.D + "=" + c.C))));
        }

        static string Join(Dictionary<string, string> attributes)
        {
            // Sorting case-insensitively makes the source's attribute order irrelevant: FailureID,
            // instance, ResultCode, SerialNumber.
            return string.Join(" ", attributes.OrderBy(a => a.Key, StringComparer.OrdinalIgnoreCase).Select(a => a.Key + "=" + a.Value));
        }

        static void CallParser(string method, params object[] args)
        {
            // These Parser methods are non-public and static. Invoke wraps their exceptions in
            // TargetInvocationException.
            Program.GetType("LordaRix.Parser").GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static IList<Dictionary<string, string>> CallEventRecords(string method, params object[] args)
        {
            return (IList<Dictionary<string, string>>)Program.GetType("LordaRix.EventRecords").GetMethod(method).Invoke(null, args);
        }

        /// <summary>Creates the key in this process's HKLM; on dispose removes the outermost key it had to create.</summary>
        sealed class MachineKey : IDisposable
        {
            readonly string created;

            public MachineKey(string path)
            {
                string[] parts = path.Split('\\');
                // The loop walks from the top key down and stops at the first missing one. If the
                // whole path exists, created stays null and Dispose deletes nothing.
                for (int i = 1; i <= parts.Length && created == null; i++)
                {
                    string key = string.Join(@"\", parts.Take(i));
                    using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(key))
                    {
                        created = existing == null ? key : null;
                    }
                }
                // CreateSubKey creates every missing level at once.
                Registry.LocalMachine.CreateSubKey(path).Close();
            }

            public void Dispose()
            {
                if (created != null)
                {
                    // Deleting the outermost created key removes everything the test put below it.
                    Registry.LocalMachine.DeleteSubKeyTree(created);
                }
            }
        }
    }
}
