/*
 * Clears the emergency state for each UnsetDeviceEmergency pendency through
 * CriarEventos.DesativarEmergencia, with false as the state flag. The device comes from
 * dispositivo, not from the pendency, so every item in a batch targets the same device. Execute
 * returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class DesativarEmergencia : AbstractPendenciaService, IPendenciaServices
    {
        private CriarEventos createEvent;
        public DesativarEmergencia(CriarEventos createEvent) 
        {
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                foreach (GenericPendency pendency in pendencys.UnsetDeviceEmergency)
                {
                    // Convert.ToInt32 throws OverflowException for a value outside the int range;
                    // the catch below logs it.
                    this.createEvent.DesativarEmergencia(Convert.ToInt32(dispositivo), pendency.PendencyId, false);
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de deviceStatus. [Manager/PendencyDeviceStatus]");
            }

            return 0;
        }
    }
}
