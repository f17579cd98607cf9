using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace LordaRix
{
    static class EventRecords
    {
        /// <summary>
        /// The records of the Windows event log that match the XPath query
        /// </summary>
        public static IList<EventRecord> GetEventRecords(string logName, string query)
        {
            List<EventRecord> records = new List<EventRecord>();
            using (EventLogReader reader = new EventLogReader(new EventLogQuery(logName, PathType.LogName, query)))
            {
                for (EventRecord record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// The record's EventData as name and value
        /// </summary>
        public static Dictionary<string, string> GetCEEmentAttributes(EventRecord record)
        {
            XElement root = XElement.Parse(record.ToXml());
            return root.Descendants(root.Name.Namespace + "Data")
                .Where(data => data.Attribute("Name") != null)
                .ToDictionary(data => data.Attribute("Name").Value, data => data.Value);
        }

        /// <summary>
        /// One dictionary per battery of the battery check's BCROut.xml: its attributes and child elements (instance, FailureID, ResultCode, SerialNumber)
        /// </summary>
        public static IList<Dictionary<string, string>> GetBCROutAttributes(string path)
        {
            if (!File.Exists(path))
            {
                return new List<Dictionary<string, string>>();
            }
            return XDocument.Load(path).Descendants("Battery").Select(ToDictionary).ToList();
        }

        /// <summary>
        /// The test mode's records, kept below the Devices key: SimulateEvents\Battery\<n> or SimulateEvents\Storage\<n>, one value per attribute
        /// </summary>
        public static IList<Dictionary<string, string>> GetSimulateCEEmentAttributes(bool battery)
        {
            List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
            using (RegistryKey simulated = Registry.LocalMachine.OpenSubKey(Parser.Devices_HKLM + @"\SimulateEvents\" + (battery ? "Battery" : "Storage")))
            {
                if (simulated != null)
                {
                    foreach (string name in simulated.GetSubKeyNames().OrderBy(n => n))
                    {
                        using (RegistryKey record = simulated.OpenSubKey(name))
                        {
                            records.Add(record.GetValueNames().ToDictionary(value => value, value => record.GetValue(value).ToString()));
                        }
                    }
                }
            }
            return records;
        }

        private static Dictionary<string, string> ToDictionary(XElement battery)
        {
            Dictionary<string, string> attributes = battery.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
            foreach (XElement child in battery.Elements())
            {
                attributes[child.Name.LocalName] = child.Value;
            }
            return attributes;
        }
    }
}
