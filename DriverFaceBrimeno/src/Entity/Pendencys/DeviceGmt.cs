/*
 * Holds an integer id and an integer gmt value, nothing more.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class DeviceGmt
    {
        public int id { get; set; }
        public int gmt { get; set; }
    }
}
