/*
 * Pendency id, manager device id and person id for one command.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class ExcludePhoto
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
        public int PersonId { get; set; }
    }
}
