/*
 * Pendency id and manager device id; ReceivedPendencys.InputStatus holds GenericPendency instead.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class InputStatus
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
    }
}
