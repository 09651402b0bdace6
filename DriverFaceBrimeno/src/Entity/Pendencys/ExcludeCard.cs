/*
 * Pendency id, manager device id and a card string for one command.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class ExcludeCard
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
        public string Card { get; set; }
    }
}
