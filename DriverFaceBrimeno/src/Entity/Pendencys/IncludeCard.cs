/*
 * One card record for a manager device: card number and card technology as strings, plus an owner
 * given by a type string and an integer id.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class IncludeCard
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
        public string CardNumber { get; set; }
        public string CardTechnology { get; set; }
        public string OwnerType { get; set; }
        public int OwnerId { get; set; }
    }
}
