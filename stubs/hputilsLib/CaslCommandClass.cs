// Stand-in for HP's utilities library (Interop.hputilsLib): the "Battery.Info" command describes a battery
// of the machine as XML. Batteries come from a folder in Linux's power_supply layout (one folder per
// supply, with files type, charge_full_design/charge_full in µAh or energy_full_design/energy_full in µWh
// with voltage_min_design in µV, model_name, serial_number), named by the environment variable
// HPUTILS_POWER_SUPPLY, else /sys/class/power_supply. Capacities are in mWh; no such battery: no XML.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace hputilsLib
{
    public class CaslCommandClass
    {
        public void Execute(string command, byte index, ref object result)
        {
            if (command != "Battery.Info")
            {
                return;
            }
            string supplies = Environment.GetEnvironmentVariable("HPUTILS_POWER_SUPPLY");
            if (string.IsNullOrEmpty(supplies))
            {
                supplies = "/sys/class/power_supply";
            }
            string battery = Directory.Exists(supplies)
                ? Directory.GetDirectories(supplies).OrderBy(d => d, StringComparer.Ordinal).Where(d => Read(d, "type") == "Battery").ElementAtOrDefault(index)
                : null;
            if (battery == null)
            {
                result = string.Empty;
                return;
            }
            string serialNumber = Read(battery, "serial_number");
            var info = new XElement("BatteryInfo",
                new XElement("DesignCapacity", MilliwattHours(battery, "full_design")),
                new XElement("LastFullChargeCapacity", MilliwattHours(battery, "full")),
                new XElement("CTLabel", Read(battery, "model_name") + "-" + serialNumber),
                new XElement("SerialNumber", serialNumber));
            result = "<?xml version=\"1.0\"?>" + info;
        }

        private static long MilliwattHours(string battery, string name)
        {
            string energy = Read(battery, "energy_" + name);
            if (energy != null)
            {
                return long.Parse(energy) / 1000;
            }
            return long.Parse(Read(battery, "charge_" + name)) * long.Parse(Read(battery, "voltage_min_design")) / 1000000000;
        }

        private static string Read(string folder, string name)
        {
            string file = Path.Combine(folder, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
    }
}
