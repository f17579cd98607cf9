using System.Collections.Generic;

namespace LordaRix
{
    /// <summary>
    /// The charge capacities of each battery by day, kept in BatteryHistory.json
    /// </summary>
    public class BatteryHistory
    {
        public List<BatteryInfo> Batteries { get; set; }
    }

    public class BatteryInfo
    {
        public string CTLabel { get; set; }
        public List<Capacity> ChargeCapacity { get; set; }
    }

    /// <summary>
    /// D: the day (yyyyMMdd), C: the capacity in percent of the design capacity
    /// </summary>
    public class Capacity
    {
        public string D { get; set; }
        public string C { get; set; }
    }

    public class CapacityInfo
    {
        public string Capacity { get; set; }
        public string SerialNumber { get; set; }
    }
}
