using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using IXVEVO.ProfileService.Models;
using IXVEVO.SupportAssistant.Engine.Utils;
using Xunit;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>Ci and StateData: the user's contact information and the PC's state sent to the profile service, the page opened with the session id.</summary>
    public class ContactStateTests
    {
        const string HPSA = @"SOFTWARE\Velvito-Calmelix\HPActiveSupport";
        const string Devices = HPSA + @"\Devices";
        const string Registration = @"SOFTWARE\Velvito-Calmelix\HPSF\Registration";
        /// <summary>
        /// SerialNumber 5CD7Xy is not the host's HOST1, so device facts come from that device's own
        /// key.
        /// </summary>
        const string Job = "LordaRix://hpsupport&Ci=true&StateData=true&SerialNumber=5CD7Xy";

        [Fact]
        public void JobSendsContactAndDeviceStateUnderTheSessionIdOfTheOpenedPage()
        {
            using (var machine = SupportApp())
            using (var service = new ProfileServiceHost(machine, "k-7f3a"))
            {
                string device = Devices + @"\5CD7Xy";
                machine.SetValue(HKLM, device, "ProductNumber", "X7Q21UA");
                machine.SetValue(HKLM, device, "ProductLine", "IXVEVO Notebook-15 series KV");
                machine.SetValue(HKLM, device, "ProductName", "Laptop 15 & Dock");
                machine.SetValue(HKLM, device, "UUID", "4c4c4544-0042-3510-8052-b3c04f4e3332");
                machine.SetValue(HKLM, device, "WSD", "2024-05-01");
                machine.SetValue(HKCU, Registration, "FirstName", "Zed");
                machine.SetValue(HKCU, Registration, "Phone", "+1 514 555 0100");
                machine.SetValue(HKCU, Registration, "Email", "zoe@example.test");
                machine.SetValue(HKCU, Registration, "CountryName", "Canada");
                // The saved key matches the one the service expects, so the upload is accepted.
                SaveSecrets(machine, "k-7f3a", "{\"CustomerProfileObject\":{\"FirstName\":\"Zoë\",\"LastName\":\"Tremblay\",\"PrimaryUse\":\"Item003\",\"CompanyName\":\"Tremblay & Fils\"}}");

                machine.Run(Job);

                CacheInterchange sent = Assert.Single(service.Stored);
                // The stored record and the opened page must carry the same session id.
                Assert.True(Guid.TryParse(sent.SessionId, out _));
                string url = Assert.Single(machine.OpenedUrls);
                Assert.StartsWith("https://support.test/page?StateData=", url);
                Assert.EndsWith("&ci=" + sent.SessionId, url);
                // KV is the last two letters of the ProductLine set above; fr and CA match the
                // Lang fr-CA set in SupportApp.
                Assert.Equal(new[] { "LordaRix", "/hpsupport", "4c4c4544-0042-3510-8052-b3c04f4e3332", "X7Q21UA", "KV", "CA", "fr", "8.3.1.2" },
                    new[] { sent.Source, sent.Context, sent.UUID, sent.ProductNumber, sent.PL, sent.CountryCode, sent.LanguageCode, sent.Hpsa });

                // The profile's fields first; the registration fills the rest and gives the phone.
                Contact contact = SerializeUtil.Deserialize<Contact>(sent.PIData);
                // Zoë from the profile wins over the registration's Zed; Item003 is expected back
                // as its label.
                Assert.Equal(new[] { "Zoë", "Tremblay", "+1 514 555 0100", "zoe@example.test", "Canada", "fr", "Home-based business", "Tremblay & Fils" },
                    new[] { contact.FirstName, contact.LastName, contact.Phone, contact.Email, contact.Country, contact.Language, contact.PrimaryUse, contact.Company });

                Dictionary<string, string> facts = Facts(sent.StateData);
                // HostPC_Pn is the host's H1PN, sent beside the device's X7Q21UA because the two
                // serial numbers differ.
                Assert.Equal(new[] { "X7Q21UA", "KV", "Laptop 15 & Dock", "2024-05-01", "H1PN", "fr-CA", "CA", "8.3.1.2" },
                    new[] { facts["ProductNumber"], facts["PL"], facts["ProductName"], facts["WSD"], facts["HostPC_Pn"], facts["LC"], facts["CC"], facts["HpsaVersion"] });
            }
        }

        [Fact]
        public void WithoutProfileOrRegistrationTheHostsStateIsStillSent()
        {
            using (var machine = SupportApp())
            using (var service = new ProfileServiceHost(machine, "YOUR_API_KEY"))
            {
                machine.Run("LordaRix://hpsupport&Ci=true&StateData=true");

                CacheInterchange sent = Assert.Single(service.Stored);
                Assert.EndsWith("&ci=" + sent.SessionId, Assert.Single(machine.OpenedUrls));
                Assert.True(string.IsNullOrEmpty(sent.PIData));
                Dictionary<string, string> facts = Facts(sent.StateData);
                // With no SerialNumber, the host itself is the device, so ProductNumber is H1PN
                // and no HostPC_Pn is sent.
                Assert.Equal(new[] { "H1PN", "fr-CA" }, new[] { facts["ProductNumber"], facts["LC"] });
                Assert.False(facts.ContainsKey("HostPC_Pn"));
            }
        }

        [Fact]
        public void ProfileThatIsNotEncryptedForTheUserLeavesTheRegistration()
        {
            using (var machine = SupportApp())
            using (var service = new ProfileServiceHost(machine, "YOUR_API_KEY"))
            {
                Directory.CreateDirectory(Path.Combine(machine.Home, ".local"));
                // Plain JSON, which user-scope data protection cannot unprotect, so the
                // registration's Zed is expected.
                File.WriteAllText(ProfilePath(machine), "{\"CustomerProfileObject\":{\"FirstName\":\"Plain\"}}");
                machine.SetValue(HKCU, Registration, "FirstName", "Zed");

                machine.Run(Job);

                Assert.Equal("Zed", SerializeUtil.Deserialize<Contact>(Assert.Single(service.Stored).PIData).FirstName);
            }
        }

        [Fact]
        public void ServiceRefusingTheApiKeyStoresNothingAndThePageStillOpens()
        {
            using (var machine = SupportApp())
            using (var service = new ProfileServiceHost(machine, "k-7f3a"))
            {
                // No key is saved here, so the service, expecting k-7f3a, refuses the upload; the
                // page must open anyway.
                machine.Run(Job);

                Assert.Empty(service.Stored);
                // 36 characters of hex and hyphens is the text form of a GUID.
                Assert.Matches("^https://support.test/page\\?StateData=.+&ci=[0-9a-f-]{36}$", Assert.Single(machine.OpenedUrls));
            }
        }

        /// <summary>A machine with the support app (version, language, the page, the host PC) and its engine in its folder.</summary>
        static LordaRixMachine SupportApp()
        {
            var machine = new LordaRixMachine();
            string folder = Path.Combine(machine.Root, "app");
            machine.SetValue(HKLM, HPSA, "Path", folder);
            machine.SetValue(HKLM, HPSA, "Version", "8.3.1.2");
            machine.SetValue(HKLM, HPSA + @"\HPHC", "Lang", "fr-CA");
            machine.SetValue(HKLM, HPSA + @"\HPSF\RegURL", "hpsupport", "https://support.test/page");
            machine.SetValue(HKLM, Devices, "SerialNumber", "HOST1");
            machine.SetValue(HKLM, Devices, "ProductNumber", "H1PN");
            // Parser loads MainAppPath + "\IXVEVO.SupportAssistant.Engine.dll": under Mono one file name beside the folder.
            File.Copy(Path.Combine(ProgramFolder, "IXVEVO.SupportAssistant.Engine.dll"), folder + @"\IXVEVO.SupportAssistant.Engine.dll");
            return machine;
        }

        /// <summary>Profile.json below LocalApplicationData ($HOME/.local/share under Mono), its Windows path one file name.</summary>
        static string ProfilePath(LordaRixMachine machine) => Path.Combine(machine.Home, ".local", @"share\HP\HP Support Framework\Profile\Profile.json");

        /// <summary>Keeps the api key (ServiceInterface.EncryptString) and writes the encrypted Profile.json in the machine's HOME, as README says.</summary>
        static void SaveSecrets(LordaRixMachine machine, string apiKey, string profile)
        {
            // Under Mono only .local is a folder; the rest of the profile path is one file name,
            // so nothing deeper is made.
            Directory.CreateDirectory(Path.Combine(machine.Home, ".local"));
            // The JSON goes through a file so its quotes need no escaping inside the script.
            File.WriteAllText(Path.Combine(machine.Root, "profile.json"), profile);
            File.WriteAllText(Path.Combine(machine.Root, "secrets.cs"),
                $"IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface.Instance().EncryptString(\"ApiKey\", \"{apiKey}\");\n" +
                $"System.IO.File.WriteAllBytes(@\"{ProfilePath(machine)}\", System.Security.Cryptography.ProtectedData.Protect(System.IO.File.ReadAllBytes(\"profile.json\"), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));\n");
            string serviceManager = Path.Combine(ProgramFolder, "IXVEVO.SupportFramework.ServiceManager.dll");
            // The script runs in the machine's root with its HOME, so profile.json resolves there
            // and the user-scope keys are the ones the program reads.
            ProfileServiceHost.Run("csharp", $"-r:System.Security \"-r:{serviceManager}\" secrets.cs", machine.Root, machine);
        }

        /// <summary>The facts of the URL-encoded state data.</summary>
        static Dictionary<string, string> Facts(string stateData) =>
            WebUtility.UrlDecode(stateData).Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
    }
}
