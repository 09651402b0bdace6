/*
 * Pairs a pendency id with the manager device it targets.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class DeviceDateTime
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
    }
}
