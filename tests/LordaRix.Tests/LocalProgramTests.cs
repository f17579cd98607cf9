using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>
    /// Test programs for the local jobs: one that records its arguments beside itself (file name + ".log") and
    /// has a product version (started by a Windows path such as \\HP\\x.exe, it writes /HP/x.exe.log), signed by the maker, by CyberLink, by another company, and unsigned;
    /// and the maker's copy with one byte changed after signing.
    /// </summary>
    public sealed class TestPrograms : IDisposable
    {
        /// <summary>
        /// The recorder drops everything before the first backslash of its start path and turns
        /// backslashes into slashes. A start as C:\HP\x.exe writes /HP/x.exe.log.
        /// </summary>
        const string Source = "using System; using System.IO; using System.Reflection;\n"
            + "[assembly: AssemblyFileVersion(\"4.2.0.0\")] [assembly: AssemblyInformationalVersion(\"4.2.1.0\")]\n"
            + "class Recorder { static void Main(string[] args) {\n"
            + "  string self = Environment.GetCommandLineArgs()[0];\n"
            + "  File.WriteAllText(self.Substring(self.IndexOf('\\\\')).Replace('\\\\', '/') + \".log\", string.Join(\" \", args)); } }\n";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lordarix-programs-" + Guid.NewGuid().ToString("N"));
        public string Unsigned => Path.Combine(Folder, "Recorder.exe");
        public string SignedByMaker => Signed("HP Inc.");
        public string SignedByCyberLink => Signed("CyberLink Corp.");
        public string SignedByOther => Signed("Contoso Ltd.");
        public string DamagedByMaker => Path.Combine(Folder, "Damaged.exe");
        private static readonly string[] Companies = { "HP Inc.", "CyberLink Corp.", "Contoso Ltd." };

        public TestPrograms()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "Recorder.cs"), Source);
            Exec("mcs", "-out:Recorder.exe Recorder.cs");
            foreach (string company in Companies)
            {
                // Each company gets a fresh key.pem that overwrites the previous one. The sign
                // step must run before the next req.
                Exec("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj \"/CN={company}/O={company}\" -keyout key.pem -out \"{company}.pem\"");
                Exec("osslsigncode", $"sign -certs \"{company}.pem\" -key key.pem -in Recorder.exe -out \"{Signed(company)}\"");
            }
            byte[] damaged = File.ReadAllBytes(SignedByMaker);
            // The ".log" literal is stored as UTF-16, and Latin-1 maps each byte to one char.
            // Index + 2 is its 'l', which changes the signed bytes so the signature no longer
            // matches.
            damaged[Encoding.GetEncoding("iso-8859-1").GetString(damaged).IndexOf(".\0l\0o\0g", StringComparison.Ordinal) + 2] = (byte)'L';
            File.WriteAllBytes(DamagedByMaker, damaged);
        }

        /// <summary>Makes the machine (its HOME) trust the certificates the programs are signed with.</summary>
        public void Trust(LordaRixMachine machine)
        {
            foreach (string company in Companies)
            {
                // This runs for each company, because every signed copy uses its own self-signed
                // certificate.
                ProfileServiceHost.Run("cert-sync", $"--user \"{company}.pem\"", Folder, machine);
            }
        }

        private string Signed(string company) => Path.Combine(Folder, company + ".exe");

        private void Exec(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                // The command goes into the failure message, so a missing mcs, openssl or
                // osslsigncode is named.
                Assert.True(process.ExitCode == 0, program + " " + arguments);
            }
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }

    /// <summary>
    /// Bundled tools, recovery manager, hardware diagnostics, windiag detection and the user guide. Their paths are
    /// Windows paths: File APIs see them as one file name in the working folder, a process start as a path under /;
    /// the diagnostics tests place the windiag shortcut under the same machine-wide ProgramData, hence one collection.
    /// </summary>
    [Collection("Machine-wide files")]
    public class LocalProgramTests : IClassFixture<TestPrograms>, IDisposable
    {
        /// <summary>
        /// The leading backslash is no root on Unix. Path.Combine keeps the working folder and the
        /// whole Windows path as one file name.
        /// </summary>
        const string Framework = @"\HP\HP Support Framework\";
        const string Protocol = @"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Extensions\windows.protocol\hpdiags\AppXtmg3r6cvj9wet4h4wywwpb2rp2b4nj2n";
        const string Packages = @"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
        const string WindiagPackage = "AD2F1837.HPPCHardwareDiagnosticsWindows_{0}_x64__v10z8vjag6ke6";
        const string HpHwDiagA = @"C:\Program Files (x86)\Hp\HpHwDiag\HpHwDiagA.exe";
        /// <summary>
        /// Under Mono, CommonApplicationData is /usr/share. This is the same file the diagnostics
        /// tests write, hence the shared collection.
        /// </summary>
        const string WindiagShortcut = @"/usr/share\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";

        private readonly TestPrograms programs;
        private readonly LordaRixMachine machine = new LordaRixMachine();
        private readonly List<string> placed = new List<string>();

        public LocalProgramTests(TestPrograms programs)
        {
            this.programs = programs;
        }

        /// <summary>Puts the program under the Windows path (in the working folder) and where a start runs it (under /).</summary>
        private string Place(string windowsPath, string program, string folder = null)
        {
            // Overwrite is needed because a test may place a new program at a path it already
            // used.
            File.Copy(program, Path.Combine(folder ?? machine.WorkFolder, windowsPath), true);
            string real = windowsPath.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(real));
            File.Copy(program, real, true);
            placed.Add(real);
            return real;
        }

        /// <summary>The arguments the placed program was started with, or null when it was not started.</summary>
        private static string StartedWith(string real) => File.Exists(real + ".log") ? File.ReadAllText(real + ".log") : null;

        public void Dispose()
        {
            foreach (string file in placed)
            {
                File.Delete(file);
                File.Delete(file + ".log");
                // Empty folders are removed upwards and the loop stops at / or at the first folder
                // that still holds entries.
                for (string folder = Path.GetDirectoryName(file); folder != "/" && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any(); folder = Path.GetDirectoryName(folder))
                {
                    Directory.Delete(folder);
                }
            }
            machine.Dispose();
        }

        [Fact]
        public void BundledToolsStartSignedWithTheirArguments()
        {
            // An empty string means the tool started with no arguments.
            var tools = new[]
            {
                ("/hpaudiocheck", @"HPAudioCheck\HPAudioCheck.exe", ""),
                ("/hpprintspooler", @"HPPrintSpooler\HPPrintSpooler.exe", ""),
                ("/ipgprintscandoctor", "PsDrLauncher.exe", ""),
                ("/hposcheck", @"HPOSCheck\HPOSCheck.exe", "/p 10"),
                ("/hpperformancetuneup", @"HPPerformanceTuneup\HPPerformanceTuneup.exe", ""),
                ("/hpnetworkcheck", @"HPNetworkCheck\HPNetworkCheck.exe", "/p 70"),
                ("/hpbatterycheck", @"HPBatteryCheck\HPBC.exe", ""),
            };
            foreach (var (job, tool, arguments) in tools)
            {
                string real = Place(Framework + @"Resources\" + tool, programs.SignedByMaker);

                machine.Run(job);

                Assert.Equal(arguments, StartedWith(real));
            }
        }

        [Fact]
        public void BundledToolUnsignedOrSignedByAnotherDoesNotStart()
        {
            string unsigned = Place(Framework + @"Resources\HPAudioCheck\HPAudioCheck.exe", programs.Unsigned);
            // The signed program is started only when the maker signed it, so a signature by
            // another company is refused just like no signature.
            string other = Place(Framework + @"Resources\HPOSCheck\HPOSCheck.exe", programs.SignedByOther);

            machine.Run("/hpaudiocheck");
            machine.Run("/hposcheck");

            Assert.Null(StartedWith(unsigned));
            Assert.Null(StartedWith(other));
        }

        [Fact]
        public void RecoveryManagerStartsWithTheCallbackAndTheProgramWithTheSerialNumber()
        {
            string recoveryMgr = Place(@"\Hewlett-Packard\Recovery\RecoveryMgr.exe", programs.SignedByMaker);
            string program = Place(@"\Hewlett-Packard\HP Recovery Manager\HPRecovery.exe", programs.SignedByMaker);
            // Trust is required first. The next test shows the maker's program does not start
            // before it.
            programs.Trust(machine);

            machine.Run("/cb_RestoreDrivers");
            machine.Run("/hp_HPRecovery.exe", "5CD7Xy");

            // The callback passes the name after cb_ as a single /-prefixed argument.
            Assert.Equal("/RestoreDrivers", StartedWith(recoveryMgr));
            // The serial number is the only argument.
            Assert.Equal("5CD7Xy", StartedWith(program));
        }

        [Fact]
        public void RecoveryManagerStartsOnlyForItsSigners()
        {
            // Placed under HP rather than Hewlett-Packard, so the callback finds it before
            // RecoveryMgr.exe.
            string rebecca = Place(@"\HP\HP Recovery Manager\rebecca.exe", programs.SignedByCyberLink);
            string recoveryMgr = Place(@"\Hewlett-Packard\Recovery\RecoveryMgr.exe", programs.SignedByMaker);
            string byCyberLink = Place(@"\Hewlett-Packard\HP Recovery Manager\Tool.exe", programs.SignedByCyberLink);
            string byOther = Place(@"\Hewlett-Packard\HP Recovery Manager\Other.exe", programs.SignedByOther);
            string unsigned = Place(@"\Hewlett-Packard\HP Recovery Manager\Unsigned.exe", programs.Unsigned);
            string damaged = Place(@"\Hewlett-Packard\HP Recovery Manager\Damaged.exe", programs.DamagedByMaker);
            string byMaker = Place(@"\Hewlett-Packard\HP Recovery Manager\HPRecovery.exe", programs.SignedByMaker);

            // the maker's program is not started before this PC trusts the maker's certificate
            machine.Run("/hp_HPRecovery.exe", "5CD7Xy");
            Assert.Null(StartedWith(byMaker));
            programs.Trust(machine);

            machine.Run("/cb_Restore");
            foreach (string program in new[] { "Tool.exe", "Other.exe", "Unsigned.exe", "Damaged.exe" })
            {
                machine.Run("/hp_" + program, "5CD7Xy");
            }

            // the callback takes rebecca.exe first (CyberLink signs it) and gives it no arguments
            Assert.Equal("", StartedWith(rebecca));
            // rebecca.exe was taken, so RecoveryMgr.exe was not started.
            Assert.Null(StartedWith(recoveryMgr));
            // Tool.exe carries the same signature as rebecca.exe, yet a /hp_ start refuses it.
            Assert.Null(StartedWith(byCyberLink));
            Assert.Null(StartedWith(byOther));
            Assert.Null(StartedWith(unsigned));
            Assert.Null(StartedWith(damaged));

            // Only the working-folder copy is removed, which is the name the callback's file check
            // sees.
            File.Delete(Path.Combine(machine.WorkFolder, @"\HP\HP Recovery Manager\rebecca.exe"));
            File.Delete(recoveryMgr);
            // RecoveryMgr.exe is now signed by another company, so the callback must not start it.
            Place(@"\Hewlett-Packard\Recovery\RecoveryMgr.exe", programs.SignedByOther);
            machine.Run("/cb_Restore");
            Assert.Null(StartedWith(recoveryMgr));
        }

        /// <summary>Registers the UWP package of the diagnostics and its protocol as Windows does.</summary>
        private void RegisterWindiagPackage(string version, string protocolPackage)
        {
            machine.SetValue(HKCR, Protocol, string.Format(protocolPackage, version), "");
            // the package check reads the name's case; Mono's own CreateSubKey would lower it
            Directory.CreateDirectory(Path.Combine(machine.RegistryPath, HKCR, Packages.Replace('\\', '/').ToLowerInvariant(), string.Format(WindiagPackage, version)));
        }

        private string DebugLog() => File.Exists(machine.DebugLogFile) ? File.ReadAllText(machine.DebugLogFile) : "";

        [Fact]
        public void HardwareDiagnosticsTakeHpHwDiagThenThePackageThenTheSolutionThenThePage()
        {
            const string ProtocolTried = "the received windiag param is:/launchhphwdiag";
            const string Solution = Framework + @"solutions\en-US\Solution_WinDiags.html";
            machine.SetValue(HKLM, @"SOFTWARE\Velvito-Calmelix\HPActiveSupport\HPSF\RegURL", "learnwindiags", "https://support.test/windiags");
            machine.SetValue(HKLM, @"Software\Wow6432Node\HP\HPActiveSupport\HPHC", "Lang", "en-US");
            File.WriteAllText(Path.Combine(machine.WorkFolder, Solution), "<html/>");
            // The viewer is unsigned and still starts.
            string viewer = Place(Framework + @"Resources\HPSFViewer.exe", programs.Unsigned);
            // the viewer's working folder as a start names it (Mono keeps the last '\\'); removed with the placed files
            Directory.CreateDirectory("/HP/HP Support Framework\\");
            placed.Add("/HP/HP Support Framework\\/viewer's working folder");
            RegisterWindiagPackage("1.6.2.0", WindiagPackage);
            // HpHwDiagA exists only as a file name in the working folder.
            File.Copy(programs.Unsigned, Path.Combine(machine.WorkFolder, HpHwDiagA));

            // Mono can't start a path with a drive letter: the job stops there
            machine.Run("/launchhphwdiag");
            Assert.Contains("Windiag run X64:" + HpHwDiagA, DebugLog());
            Assert.DoesNotContain(ProtocolTried, DebugLog());

            // Mono has no handler for the protocol, so the job goes on to the viewer
            File.Delete(Path.Combine(machine.WorkFolder, HpHwDiagA));
            machine.Run("/launchhphwdiag");
            Assert.Contains(ProtocolTried, DebugLog());
            Assert.Equal("Solution_WinDiags.html", StartedWith(viewer));
            // While the solution file exists, the page is not opened.
            Assert.Empty(machine.OpenedUrls);

            File.Delete(Path.Combine(machine.WorkFolder, Solution));
            machine.Run("/launchhphwdiag");
            // Without the solution file, the job opens the learnwindiags URL.
            Assert.Equal(new[] { "https://support.test/windiags" }, machine.OpenedUrls);
        }

        [Fact]
        public void HardwareDiagnosticsProtocolOnlyForTheMakersPackageFromVersion155()
        {
            // The package name ends in another publisher suffix.
            RegisterWindiagPackage("1.6.2.0", "AD2F1837.HPPCHardwareDiagnosticsWindows_{0}_x64__other");
            machine.Run("/launchhphwdiag");
            // The first registration is cleared so only the low version remains.
            Directory.Delete(Path.Combine(machine.RegistryPath, HKCR), true);
            RegisterWindiagPackage("1.5.4.9", WindiagPackage);
            machine.Run("/launchhphwdiag");

            Assert.Contains("it is not safe", DebugLog());
            // Neither package reaches the protocol.
            Assert.DoesNotContain("the received windiag param", DebugLog());
        }

        /// <summary>A shell link (MS-SHLLINK) with an empty ID list and a LinkInfo whose local base path is the target.</summary>
        private static byte[] ShellLink(string target)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                byte[] path = Encoding.ASCII.GetBytes(target + "\0");
                writer.Write(0x4C);
                // LinkCLSID.
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(0x3); // HasLinkTargetIDList, HasLinkInfo
                writer.Write(new byte[0x4C - 0x18]);
                // IDListSize 2 covers just the 2-byte terminal below.
                writer.Write((short)2); // an empty ID list: its terminal only
                writer.Write((short)0);
                // The VolumeID starts right after the 0x1C LinkInfo header and is 0x11 bytes long,
                // so the base path starts at 0x2D.
                int volumeId = 0x1C, basePath = volumeId + 0x11;
                // LinkInfoSize runs to the end of the one-byte suffix. A 60-byte target gives 0x2D
                // + 61 + 1 = 107.
                writer.Write(basePath + path.Length + 1);
                // The fields are: header size, flags (VolumeIDAndLocalBasePath), VolumeID offset,
                // base path offset, no network link, and the suffix offset right after the path.
                foreach (int field in new[] { 0x1C, 1, volumeId, basePath, 0, basePath + path.Length })
                {
                    writer.Write(field);
                }
                // The VolumeID holds its size, fixed drive type 3, serial 0 and label offset 0x10,
                // followed by one NUL label byte: 16 + 1 = 0x11.
                writer.Write(new[] { 0x11, 3, 0, 0x10 }.SelectMany(BitConverter.GetBytes).Concat(new byte[] { 0 }).ToArray());
                writer.Write(path);
                // Empty common path suffix.
                writer.Write((byte)0);
                // A zero terminal block: no extra data.
                writer.Write(0);
            }
            return stream.ToArray();
        }

        [Fact]
        public void WindiagDetectionRecordsTheShortcutTargetsVersionAndThePackageVersion()
        {
            const string Hpsa = @"Software\HP\HPActiveSupport";
            const string Target = @"C:\Program Files\HP\HP PC Hardware Diagnostics Windows\HpHwDiagW.exe";
            File.Copy(programs.Unsigned, Path.Combine(machine.WorkFolder, Target));
            File.WriteAllBytes(WindiagShortcut, ShellLink(Target));
            placed.Add(WindiagShortcut);
            RegisterWindiagPackage("1.6.2.0", WindiagPackage);

            machine.Run("iswindiaguwpexist");

            Assert.Equal("true", machine.GetValue(HKLM, Hpsa, "IsWindiagExist"));
            // The informational version is read, not the file version.
            Assert.Equal("4.2.1.0", machine.GetValue(HKLM, Hpsa, "WindiagVersion"));
            Assert.Equal("true", machine.GetValue(HKLM, Hpsa, "IsWindiagUWPExist"));
            Assert.Equal("1.6.2.0", machine.GetValue(HKLM, Hpsa, "WindiagUWPVersion"));

            File.Delete(WindiagShortcut);
            Directory.Delete(Path.Combine(machine.RegistryPath, HKCR, "local settings"), true);
            machine.Run("iswindiaguwpexist");

            // Without a shortcut or package the values are deleted, not set to false.
            Assert.All(new[] { "IsWindiagExist", "WindiagVersion", "IsWindiagUWPExist", "WindiagUWPVersion" }, name => Assert.Null(machine.GetValue(HKLM, Hpsa, name)));
        }

        [Fact]
        public void UserGuideFileIsChosenByUiCultureAndByCountryWithUseCcc()
        {
            const string Languages = @"\IXVEVO\Documentation\platform_guides\languages";
            const string Hpsf = @"Software\Wow6432Node\HP\HPActiveSupport\HPSF";
            // The user guide is called in this process, so its files resolve against this
            // process's current directory instead of the machine's working folder.
            Assembly lordaRix = Assembly.LoadFrom(Path.Combine(ProgramFolder, "LordaRix.exe"));
            Type parser = lordaRix.GetType("LordaRix.Parser"), userGuide = lordaRix.GetType("LordaRix.Actions.UserGuide");
            MethodInfo launch = userGuide.GetMethod("LaunchUserGuideFile", BindingFlags.NonPublic | BindingFlags.Instance);
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Only the first missing key in the chain is deleted afterwards, which leaves keys
            // that already existed in place.
            string createdKey = new[] { @"Software\Wow6432Node", @"Software\Wow6432Node\HP", @"Software\Wow6432Node\HP\HPActiveSupport", Hpsf }
                .First(key => Registry.LocalMachine.OpenSubKey(key) == null);
            // On Unix the whole backslash path is one folder name in the current directory.
            Directory.CreateDirectory(Languages);
            string[] guides = new[] { "userguide-pt-br.html", "userguide-pt.html", "userguide-de.html", "userguide-en.html", "userguide-fr.html", "index.html" }
                .Select(name => Place(Languages + @"\" + name, programs.Unsigned, Environment.CurrentDirectory)).ToArray();
            try
            {
                Registry.LocalMachine.CreateSubKey(Hpsf).SetValue("Country", "ZZ");
                var chosen = new List<string>();
                // pt-BR matches exactly, de-AT falls back to de, sw-KE has no guide and gets en,
                // and fr-FR with /UseCCC goes by country.
                foreach (string uiCulture in new[] { "pt-BR", "de-AT", "sw-KE", "fr-FR" })
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
                    parser.GetField("IsUsingCCC").SetValue(null, uiCulture == "fr-FR");

                    // The guide may start after the call returns. The loop waits up to 300 × 100
                    // ms = 30 s.
                    launch.Invoke(Activator.CreateInstance(userGuide, true), null);

                    for (int wait = 0; wait < 300 && !guides.Any(guide => StartedWith(guide) != null); wait++)
                    {
                        Thread.Sleep(100);
                    }
                    chosen.AddRange(guides.Where(guide => StartedWith(guide) != null).Select(Path.GetFileName));
                    // Logs are cleared so the next culture's choice is seen alone.
                    Array.ForEach(guides, guide => File.Delete(guide + ".log"));
                }

                // the country ZZ that /UseCCC names is in no region: the index
                Assert.Equal(new[] { "userguide-pt-br.html", "userguide-de.html", "userguide-en.html", "index.html" }, chosen);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                parser.GetField("IsUsingCCC").SetValue(null, false);
                // With false, a missing key is not an error.
                Registry.LocalMachine.DeleteSubKeyTree(createdKey, false);
                Array.ForEach(guides, guide => File.Delete(Path.Combine(Environment.CurrentDirectory, Languages + @"\" + Path.GetFileName(guide))));
                Directory.Delete(Languages);
            }
        }
    }
}
