/*
 * Only a pendency id; ReceivedPendencys uses it for most of its lists.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class GenericPendency
    {
        public int PendencyId { get; set; }
    }
}
