/*
 * Pendency id and manager device id, the element type of LoadAllowCardList.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class ListaLiberacaoCrachas
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
    }
}
