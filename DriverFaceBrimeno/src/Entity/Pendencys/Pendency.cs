/*
 * Links a driver id and a device id to a pendency type string.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class Pendency
    {
        public int DriverId { get; set; }
        public int DeviceId { get; set; }
        public string PendencyType { get; set; }
    }
}
