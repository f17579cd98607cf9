using System;
using System.Globalization;
using System.IO;
using Xunit;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>The printer's home page and the chat with the PC's facts and entitlement.</summary>
    public class PrinterAndChatTests
    {
        const string HPSA = @"SOFTWARE\Velvito-Calmelix\HPActiveSupport";
        const string Warranty = @"SOFTWARE\HP\HPActiveSupport\HPSF\Warranty";
        /// <summary>
        /// This is the English message expected when the translation file has no
        /// launchPrinterHome_Message.
        /// </summary>
        const string DefaultMessage = "Because the printer is not responding, the printer home page is unavailable at this time. Check the printer power and if printer is connected and try again.";

        [Fact]
        public void PrinterHomeOfAnAnsweringPrinterShowsTheTranslatedMessageUnderMono()
        {
            using (var machine = PrinterMachine("fr-FR", "fr-CA", "<launchPrinterHome_Title>Imprimante</launchPrinterHome_Title><launchPrinterHome_Message>Imprimante injoignable.</launchPrinterHome_Message>"))
            {
                machine.SetValue(HKCU, @"Software\HP\HPSF\Devices\PRN1", "Location", "localhost");

                string output = machine.Run("/launchprinterhome", "PRN1");

                // Both title and message come from the fr-FR/localize_fr-CA.xml file written by
                // PrinterMachine.
                Assert.Contains("MessageBox [Exclamation] Imprimante: Imprimante injoignable.", output);
            }
        }

        [Fact]
        public void PrinterLocationFallsBackToTheMachineKeyAndTheMessageToEnglish()
        {
            // This translation holds only the title, so the message must fall back to
            // DefaultMessage.
            using (var machine = PrinterMachine("en-US", "en-US", "<launchPrinterHome_Title>Printer</launchPrinterHome_Title>"))
            {
                // Lang and LocaleName are switched to de-DE, for which no translation file exists
                // here.
                machine.SetValue(HKLM, @"SOFTWARE\Velvito-Calmelix\HPActiveSupport\HPHC", "Lang", "de-DE");
                machine.SetValue(HKCU, @"Control Panel\International", "LocaleName", "de-DE");
                // PRN2 has no HKCU location, so it must be read from the Wow6432Node machine key.
                // The .invalid name never resolves.
                machine.SetValue(HKLM, @"Software\Wow6432Node\HP\HPActiveSupport\Devices\PRN2", "Location", "printer.invalid");

                Assert.Contains("MessageBox [Exclamation] Printer: " + DefaultMessage, machine.Run("/launchprinterhome", "PRN2"));
                // PRN3 has no location in either place, so no window is shown.
                Assert.DoesNotContain("MessageBox", machine.Run("/launchprinterhome", "PRN3"));
            }
        }

        [Fact]
        public void HubChatAddsLanguageLocationProductAndEntitlement()
        {
            using (var machine = new LordaRixMachine())
            {
                machine.SetValue(HKLM, HPSA + @"\HPHC", "Lang", "fr-CA");
                machine.SetValue(HKLM, HPSA + @"\Devices", "ProductNumber", "X7Q21UA");
                machine.SetValue(HKLM, @"SOFTWARE\Wow6432Node\HP\HPActiveSupport\HPSF", "Country", "LU");
                machine.SetValue(HKLM, Warranty, "CED", Month(1));

                // The first run takes h_cc from Lang (fr-CA → CA). After Geo Name is set, h_cc is
                // BE. With /UseCCC, the HPSF Country (LU) wins over Geo.
                machine.Run("/hubchat", "https://chat.test/hub?q=1");
                machine.SetValue(HKCU, @"Control Panel\International\Geo", "Name", "BE");
                machine.Run("/hubchat", "https://chat.test/hub?q=1");
                machine.Run("/hubchat", "https://chat.test/hub?q=1", "/UseCCC");

                Assert.Equal(new[]
                {
                    "https://chat.test/hub?q=1&h_lang=fr&h_cc=CA&h_product=X7Q21UA&ent=1",
                    "https://chat.test/hub?q=1&h_lang=fr&h_cc=BE&h_product=X7Q21UA&ent=1",
                    "https://chat.test/hub?q=1&h_lang=fr&h_cc=LU&h_product=X7Q21UA&ent=1"
                }, machine.OpenedUrls);
            }
        }

        [Fact]
        public void EntitlementRunsToTheWarrantyEndElseSixMonthsAfterTheBornOnDate()
        {
            using (var machine = new LordaRixMachine())
            {
                // "00000000" stands for no date, so CED gives no entitlement and the later steps
                // depend on WED and Born_On_Date.
                machine.SetValue(HKLM, Warranty, "CED", "00000000");
                machine.SetValue(HKLM, Warranty, "WED", Month(-1));
                machine.SetValue(HKLM, Warranty, "Born_On_Date", Month(-5));
                // The first run has WED set but passed, which gives ent=0 despite a Born_On_Date
                // only 5 months back. With WED cleared, 5 months gives 1, 7 months gives 0, and no
                // date gives 0.
                machine.Run("/hubchat", "https://chat.test/hub");
                machine.SetValue(HKLM, Warranty, "WED", "00000000");
                machine.Run("/hubchat", "https://chat.test/hub");
                machine.SetValue(HKLM, Warranty, "Born_On_Date", Month(-7));
                machine.Run("/hubchat", "https://chat.test/hub");
                machine.SetValue(HKLM, Warranty, "Born_On_Date", "00000000");
                machine.Run("/hubchat", "https://chat.test/hub");

                // The last 6 characters are "&ent=N", so ent must be the final parameter.
                Assert.Equal(new[] { "&ent=0", "&ent=1", "&ent=0", "&ent=0" }, Array.ConvertAll(machine.OpenedUrls, url => url.Substring(url.Length - 6)));
            }
        }

        /// <summary>A machine whose support app (HPSA Path) holds the translation of the UI language for the locale.</summary>
        static LordaRixMachine PrinterMachine(string language, string locale, string translations)
        {
            var machine = new LordaRixMachine();
            // The trailing "/" is needed because the translation path is built by concatenating
            // onto app.
            string app = Path.Combine(machine.Root, "app") + "/";
            Directory.CreateDirectory(app);
            machine.SetValue(HKLM, HPSA, "Path", app);
            machine.SetValue(HKLM, HPSA + @"\HPHC", "Lang", language);
            machine.SetValue(HKCU, @"Control Panel\International", "LocaleName", locale);
            // File.Exists sees the Windows path as one file name, XmlDocument.Load reads it as a URI with folders
            string file = app + @"Resources\Translations\" + language + @"\localize_" + locale + ".xml";
            Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', '/')));
            foreach (string name in new[] { file, file.Replace('\\', '/') })
            {
                File.WriteAllText(name, "<LOCALIZATION>" + translations + "</LOCALIZATION>");
            }
            return machine;
        }

        static string Month(int fromNow)
        {
            // AddMonths clamps to the last day of a shorter month.
            return DateTime.Today.AddMonths(fromNow).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
