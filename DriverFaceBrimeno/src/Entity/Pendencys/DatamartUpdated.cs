/*
 * Carries a pendency id, a driver id and a datamartObjectType string.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class DatamartUpdated
    {
        public int pendencyId { get; set; }
        public int driverId { get; set; }
        public string datamartObjectType { get; set; }
    }
}
