/*
 * Applies device pendencies from the manager according to their operation. Creation and updates
 * fetch the full device through CommunicationHTTP and then register or update it, while removals
 * delete by manager device id without any request. Each fetch blocks on GetResult, so items run
 * strictly one after another. An exception on one item abandons the rest of the batch, and Execute
 * returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class DeviceServices : AbstractPendenciaService, IPendenciaServices
    {
        private CommunicationHTTP comHTTP;
        private CriarEventos createEvent;

        public DeviceServices(CommunicationHTTP comHTTP, CriarEventos createEvent)
        {
            this.comHTTP = comHTTP;
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                foreach (DevicePendency dPendency in pendencys.Device)
                {
                    // Matching is exact and case-sensitive. An operation not listed falls to
                    // default and is ignored, and nothing is done with its pendency here.
                    switch (dPendency.Operation)
                    {
                        case "CREATED":
                            this.createEvent.RegisterDevices(this.comHTTP.RequestDevice(dPendency.ManagerDeviceId).GetAwaiter().GetResult(), dPendency.PendencyId);
                            break;
                        // DEVICE_CONFIG takes the UPDATED path, so it also refetches the whole
                        // device.
                        case "DEVICE_CONFIG":
                        case "UPDATED":
                            this.createEvent.UpdateDevice(this.comHTTP.RequestDevice(dPendency.ManagerDeviceId).GetAwaiter().GetResult(), dPendency.PendencyId);
                            break;
                        // REMOVED and DEVICE_REMOVED lead to the same call.
                        case "REMOVED":
                            this.createEvent.DeleteDevice(dPendency.ManagerDeviceId, dPendency.PendencyId);
                            break;
                        case "DEVICE_REMOVED":
                            this.createEvent.DeleteDevice(dPendency.ManagerDeviceId, dPendency.PendencyId);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de dispositivo. [Manager/PendencyDevice]");
            }
            return 0;
        }
    }
}
