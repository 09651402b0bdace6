using DriverFaceBrimeno.Entity.Pendencys;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Status of a device asked for by a pendency, and the answer sent back as key and value pairs.
    /// </summary>
    public class DeviceStatus
    {
        public int pendencyId { get; set; }
        public int managerDeviceId { get; set; }
        public Status[] status { get; set; }
    }
}
