/*
 * Sends date and time settings for each DeviceDateTime pendency through CriarEventos.SendDateTime,
 * with the pendency's manager device id and the whole GMT list. Execute returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class DeviceDateTimeServices : AbstractPendenciaService, IPendenciaServices
    {
        private CommunicationHTTP comHTTP;
        private CriarEventos createEvent;

        public DeviceDateTimeServices(CommunicationHTTP comHTTP, CriarEventos createEvent)
        {
            this.comHTTP = comHTTP;
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                // Fetched once per batch and shared by all items. If this request throws, no item
                // is processed and the error is only logged.
                List<DeviceGmt> gmtList = this.comHTTP.GetGmt().Result;
                for (int i = 0; i < pendencys.DeviceDateTime.Count; i++)
                {
                    DeviceGmt gmt = gmtList.Find(a => a.id == pendencys.DeviceDateTime[i].ManagerDeviceId);

                    this.createEvent.SendDateTime(pendencys.DeviceDateTime[i].ManagerDeviceId, pendencys.DeviceDateTime[i].PendencyId, gmtList);
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de atualização de data e hora. [Manager/PendencyDeviceDateTime]");
            }
            return 0;
        }
    }
}
