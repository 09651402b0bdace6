/*
 * Holds one event-collection command: its pendency id, the target manager device id, a date range
 * and an initialNSR to finalNSR range.
 */
using System;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class CollectEvent
    {
        public int pendencyId { get; set; }
        public int managerDeviceId { get; set; }
        public DateTime initialDate { get; set; }
        public DateTime finalDate { get; set; }
        public int initialNSR { get; set; }
        public int finalNSR { get; set; }
    }
}
