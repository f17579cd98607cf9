using Xunit;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>Pages opened through RegURL, the device links, the error window and HPSA 7's redirector.</summary>
    public class WebPageTests
    {
        const string HPSA = @"SOFTWARE\Velvito-Calmelix\HPActiveSupport";
        const string RegUrl = HPSA + @"\HPSF\RegURL";
        const string Devices = HPSA + @"\Devices";
        const string ErrorText = "The requested content is not available";

        [Fact]
        public void UrlFormOpensTheRegisteredPageWithSerialNumberAndSearch()
        {
            using (var machine = new LordaRixMachine())
            {
                machine.SetValue(HKLM, RegUrl, "hpsupport", "https://support.test/page");

                // Sn=true makes SerialNumber part of the page. The result has search before
                // SerialNumber, and Sn itself is not passed on.
                machine.Run("LordaRix://hpsupport&SerialNumber=5CD7Xy&Sn=true&search=battery+life");

                Assert.Equal(new[] { "https://support.test/page?search=battery+life&SerialNumber=5CD7Xy" }, machine.OpenedUrls);
            }
        }

        [Fact]
        public void SwitchFormSearchIsEncodedAndJoinsAnExistingQuery()
        {
            using (var machine = new LordaRixMachine())
            {
                machine.SetValue(HKLM, RegUrl, "hpsupport", "https://support.test/page?x=1");

                // The space is encoded as '+', and '&' is used because the page already has a
                // query.
                machine.Run("/hpsupport", "/Search=no sound");

                Assert.Equal(new[] { "https://support.test/page?x=1&search=no+sound" }, machine.OpenedUrls);
            }
        }

        [Fact]
        public void SwitchFormOpensTheDevicesOwnLink()
        {
            using (var machine = new LordaRixMachine())
            {
                machine.SetValue(HKLM, RegUrl, "hpproductfaq", "https://support.test/faq");
                // The device's own FaqLink takes precedence over the registered hpproductfaq page.
                machine.SetValue(HKLM, Devices + @"\5CD7Xy", "FaqLink", "https://support.test/faq/5CD7Xy");

                machine.Run("/hpproductfaq", "5CD7Xy");

                Assert.Equal(new[] { "https://support.test/faq/5CD7Xy" }, machine.OpenedUrls);
            }
        }

        [Fact]
        public void DeviceLinksComeFromTheHostKeyOrTheUsersDevicesAndElseTheRegisteredPage()
        {
            using (var machine = new LordaRixMachine())
            {
                // HOST1 matches the host's SerialNumber, so its SupportLink comes from the Devices
                // key. PRN9 comes from the HKCU devices, and OTHER falls back to RegURL.
                machine.SetValue(HKLM, Devices, "SerialNumber", "HOST1");
                machine.SetValue(HKLM, Devices, "SupportLink", "https://support.test/host");
                machine.SetValue(HKCU, @"SOFTWARE\Velvito-Calmelix\HPSF\Devices\PRN9", "SupportLink", "https://support.test/printer");
                machine.SetValue(HKLM, RegUrl, "hpproductpage", "https://support.test/product");

                machine.Run("/hpproductpage", "HOST1");
                machine.Run("/hpproductpage", "PRN9");
                machine.Run("/hpproductpage", "OTHER");

                Assert.Equal(new[] { "https://support.test/host", "https://support.test/printer", "https://support.test/product" }, machine.OpenedUrls);
            }
        }

        [Fact]
        public void ActionWithoutPageShowsTheErrorWindow()
        {
            using (var machine = new LordaRixMachine())
            {
                // No RegURL value exists for hpnothing.
                string output = machine.Run("LordaRix://hpnothing&SerialNumber=5CD7Xy");

                Assert.Contains("MessageBox [Error] LordaRix: " + ErrorText, output);
                Assert.Empty(machine.OpenedUrls);
            }
        }

        [Fact]
        public void Hpsa7OpensProductPageAndOtherActionsThroughTheRedirector()
        {
            using (var machine = new LordaRixMachine())
            {
                // A Version starting with 7 routes every action through the Redirector.
                machine.SetValue(HKLM, HPSA, "Version", "7.2.4.1");
                machine.SetValue(HKLM, HPSA + @"\HPHC", "Lang", "fr-CA");
                machine.SetValue(HKLM, @"SOFTWARE\Velvito-Calmelix\HPWarrantyChecker", "SimulateSKU", "X7Q21UA");
                machine.SetValue(HKLM, RegUrl, "Redirector", "https://redirect.test/go");
                machine.SetValue(HKLM, RegUrl, "hpsupport", "https://support.test/page");

                machine.Run("/hpproductpage");
                machine.Run("LordaRix://hpsupport");

                // lc and cc come from Lang fr-CA, and pn from SimulateSKU. pl and os are empty
                // here. Only the start is compared because more parameters follow.
                string facts = "&lc=fr&cc=CA&pn=X7Q21UA&pl=&os=";
                Assert.Equal(2, machine.OpenedUrls.Length);
                Assert.StartsWith("https://redirect.test/go?action=hpproductpage" + facts, machine.OpenedUrls[0]);
                Assert.StartsWith("https://redirect.test/go?action=hpsupport" + facts, machine.OpenedUrls[1]);
                // hpsa carries the full Version string.
                Assert.EndsWith("&hpsa=7.2.4.1", machine.OpenedUrls[1]);
            }
        }

        [Fact]
        public void Hpsa7WithoutRedirectorShowsTheErrorWindow()
        {
            using (var machine = new LordaRixMachine())
            {
                // There is no Redirector value, so even hpproductpage can't open.
                machine.SetValue(HKLM, HPSA, "Version", "7.0");

                Assert.Contains(ErrorText, machine.Run("/hpproductpage"));
                Assert.Empty(machine.OpenedUrls);
            }
        }

        [Fact]
        public void EServiceOpensItsRegisteredPage()
        {
            using (var machine = new LordaRixMachine())
            {
                machine.SetValue(HKLM, RegUrl, "hpeservice", "https://eservice.test/");

                // The page is expected to open unchanged, trailing slash included.
                machine.Run("/hpeservice");

                Assert.Equal(new[] { "https://eservice.test/" }, machine.OpenedUrls);
            }
        }
    }
}
