/*
 * Forwards each DeviceStatus pendency to CriarEventos.StatusDevice with its manager device id, the
 * constant true and its pendency id. This service does not extend AbstractPendenciaService. A
 * failing item stops the loop and is logged; Execute returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class DeviceStatusServices : IPendenciaServices
    {
        private CriarEventos createEvent;
        public DeviceStatusServices(CriarEventos createEvent)
        {
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                foreach (Entity.DeviceStatus deviceStatus in pendencys.DeviceStatus)
                {
                    this.createEvent.StatusDevice(deviceStatus.managerDeviceId, true,  deviceStatus.pendencyId);
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de deviceStatus. [ManagerDeviceStatus]");
            }

            return 0;
        }
    }
}
