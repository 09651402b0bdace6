using DriverFaceBrimeno.Entity.Pendencys;

namespace DriverFaceBrimeno.Service.Pendencias
{
    /// <summary>
    /// One kind of pendency: picks its list out of what was received and hands each item on.
    /// </summary>
    public interface IPendenciaServices
    {
        int Execute(ReceivedPendencys pendencys, long dispositivo = 0);
    }
}
