/*
 * Raises the emergency input status for each SetDeviceEmergency pendency by calling
 * CriarEventos.InputStatus with dispositivo, not with a device id from the pendency, so one batch
 * always targets a single device. A failure stops the remaining items and is logged. Execute
 * returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class DeviceEmergencia : AbstractPendenciaService, IPendenciaServices
    {
        CriarEventos createEvent;
        public DeviceEmergencia(CriarEventos createEvent)
        {
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                foreach (GenericPendency pendency in pendencys.SetDeviceEmergency)
                {
                    this.createEvent.InputStatus(Convert.ToInt32(dispositivo), pendency.PendencyId);
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de InputStatus. [Manager/InputStatus]");
            }

            return 0;
        }
    }
}
