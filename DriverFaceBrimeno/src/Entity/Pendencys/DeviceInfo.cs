/*
 * Pendency id and manager device id, inherited by UpdatePersonREP.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class DeviceInfo
    {
        public int pendencyId { get; set; }
        public int managerDeviceId { get; set; }
    }
}
