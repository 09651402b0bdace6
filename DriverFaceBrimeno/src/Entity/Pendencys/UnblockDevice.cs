/*
 * Pendency id, manager device id and a separate device id.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class UnblockDevice
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
        public int DeviceId { get; set; }
    }
}
