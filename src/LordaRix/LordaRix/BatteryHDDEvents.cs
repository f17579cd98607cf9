using System.Collections.Generic;

namespace LordaRix
{
    public class BatteryHDDEvents
    {
        public IList<Event> Events { get; set; }
    }
}
