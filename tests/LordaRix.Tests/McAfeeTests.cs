using System;
using System.Globalization;
using System.Linq;
using Xunit;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>/mcafee: who it runs for, then the NoAV, McAfee and McAfeeSub values from Security Center's view.</summary>
    public class McAfeeTests
    {
        const string Devices = @"SOFTWARE\HP\HPActiveSupport\Devices";
        const string Av = @"SOFTWARE\Microsoft\Security Center\Provider\Av";
        /// <summary>
        /// These are the STATE values written to each product key. The tests use 0x1000 for an
        /// active product and 0 for an inactive one.
        /// </summary>
        const int On = 0x1000, Off = 0;

        [Fact]
        public void UsConsumerPcWithoutActiveAntivirusIsMarkedNoAV()
        {
            using (var machine = McAfeeMachine("en_US", "244", "cons", ("Windows Defender", Off, null)))
            {
                machine.Run("/mcafee");

                // An empty value after '=' means the value was never written, or was written
                // empty.
                Assert.Equal("NoAV=True McAfee=False McAfeeSub=", Flags(machine));
            }
        }

        [Fact]
        public void OnlyItsLanguagesLocationsAndUsConsumersAreChecked()
        {
            // The nation differs between the pl_PL cases: 191 is checked and 193 is not. en_US is
            // checked only for the "cons" audience, and fr_FR is not checked even with 244 and
            // "cons".
            var cases = new[]
            {
                ("pl_PL", "191", "", "NoAV=True McAfee=False McAfeeSub="),
                ("pl_PL", "193", "", "NoAV= McAfee= McAfeeSub="),
                ("en_US", "244", "comm", "NoAV= McAfee= McAfeeSub="),
                ("fr_FR", "244", "cons", "NoAV= McAfee= McAfeeSub=")
            };
            foreach (var (language, nation, audience, flags) in cases)
            {
                // Each case gets a fresh machine, so values one run writes can't leak into the
                // next case.
                using (var machine = McAfeeMachine(language, nation, audience, ("Windows Defender", Off, null)))
                {
                    machine.Run("/mcafee");

                    Assert.Equal(flags, Flags(machine));
                }
            }
        }

        [Fact]
        public void WithoutSecurityCenterNothingIsSet()
        {
            // With no products, the Security Center Av key does not exist at all.
            using (var machine = McAfeeMachine("en_US", "244", "cons"))
            {
                machine.Run("/mcafee");

                Assert.Equal("NoAV= McAfee= McAfeeSub=", Flags(machine));
            }
        }

        [Fact]
        public void NoAVComesFromTheObjectStateOrAnInactiveMcAfeeOnAMachineOlderThan94Days()
        {
            // Each machine needs its own ObjectState or WSD, so three separate machines are used.
            using (var noAV = McAfeeMachine("en_GB", "242", "", ("McAfee LiveSafe", On, Day(30))))
            using (var young = McAfeeMachine("en_GB", "242", "", ("McAfee LiveSafe", Off, Day(-5))))
            using (var old = McAfeeMachine("en_GB", "242", "", ("McAfee LiveSafe", Off, Day(-5))))
            {
                // McAfee here is active and not expired, yet McAfeeNoAV_A=1 still yields
                // NoAV=True.
                noAV.SetValue(HKLM, @"SOFTWARE\HP\HPActiveSupport\HPSF\ObjectState", "McAfeeNoAV_A", "1");
                // 94 days after WSD leaves the flags unset, while 95 days (the next machine) sets
                // NoAV. This pins the boundary.
                young.SetValue(HKLM, @"SOFTWARE\HP\HPActiveSupport\HPSF\Warranty", "WSD", Day(-94));
                old.SetValue(HKLM, @"SOFTWARE\HP\HPActiveSupport\HPSF\Warranty", "WSD", Day(-95));

                foreach (var machine in new[] { noAV, young, old })
                {
                    machine.Run("/mcafee");
                }

                Assert.Equal("NoAV=True McAfee=False McAfeeSub=", Flags(noAV));
                Assert.Equal("NoAV= McAfee= McAfeeSub=", Flags(young));
                Assert.Equal("NoAV=True McAfee=False McAfeeSub=", Flags(old));
            }
        }

        [Fact]
        public void GoodHealthRecordsMcAfeeAndTheEndOfItsSubscription()
        {
            using (var active = McAfeeMachine("en_US", "244", "cons", ("McAfee Total Protection", On, Day(30))))
            using (var expired = McAfeeMachine("de_DE", "94", "", ("Windows Defender", On, null), ("McAfee Total Protection", Off, Day(-10))))
            {
                // This NoAV=True, written beforehand, must end empty once McAfee is found active.
                active.SetValue(HKLM, Devices, "NoAV", "True");

                active.Run("/mcafee");
                expired.Run("/mcafee");

                Assert.Equal("NoAV= McAfee=True McAfeeSub=" + Day(30), Flags(active));
                Assert.Equal("NoAV= McAfee=False McAfeeSub=" + Day(-10), Flags(expired));
            }
        }

        /// <summary>A machine with the user's language and location (Geo Nation), the host's audience and its antivirus products in Security Center.</summary>
        static LordaRixMachine McAfeeMachine(string language, string nation, string audience, params (string name, int state, string expiry)[] products)
        {
            var machine = new LordaRixMachine();
            // Both are set, so the language applies whichever of LC_ALL or LANG the runtime reads.
            // LC_ALL takes precedence.
            machine.Environment["LC_ALL"] = machine.Environment["LANG"] = language + ".UTF-8";
            machine.SetValue(HKCU, @"Control Panel\International\Geo", "Nation", nation);
            machine.SetValue(HKLM, Devices, "ProductAudience", audience);
            for (int i = 0; i < products.Length; i++)
            {
                // Products go under keys {0}, {1}, … in the order they are given.
                machine.SetValue(HKLM, Av + @"\{" + i + "}", "DISPLAYNAME", products[i].name);
                machine.SetValue(HKLM, Av + @"\{" + i + "}", "STATE", products[i].state);
                if (products[i].expiry != null)
                {
                    machine.SetValue(HKLM, Av + @"\{" + i + "}", "SubscriptionExpiry", products[i].expiry);
                }
            }
            return machine;
        }

        static string Day(int fromToday)
        {
            return DateTime.Today.AddDays(fromToday).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        static string Flags(LordaRixMachine machine)
        {
            // The order is fixed as NoAV, McAfee, McAfeeSub. A missing value prints as just
            // "Name=".
            return string.Join(" ", new[] { "NoAV", "McAfee", "McAfeeSub" }.Select(name => name + "=" + machine.GetValue(HKLM, Devices, name)));
        }
    }
}
