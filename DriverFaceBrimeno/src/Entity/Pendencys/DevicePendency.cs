/*
 * Device-level command with a pendency id, a long manager device id and an operation string.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class DevicePendency
    {
        public int PendencyId { get; set; }
        public long ManagerDeviceId { get; set; }
        public string Operation { get; set; }
    }
}
