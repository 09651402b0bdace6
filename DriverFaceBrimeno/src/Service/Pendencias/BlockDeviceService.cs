/*
 * Turns each BlockDevice pendency into a block command through CriarEventos, passing the
 * pendency's own device id and true. An exception from any item stops the remaining items and is
 * logged once. Execute returns 0 in every case.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class BlockDeviceService : IPendenciaServices
    {
        private CriarEventos createEvent;
        public BlockDeviceService(CriarEventos createEvent)
        {
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                foreach (BlockDevicePendency block in pendencys.BlockDevice)
                {
                    this.createEvent.BlockDevice(block.DeviceId, block.PendencyId, true);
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
