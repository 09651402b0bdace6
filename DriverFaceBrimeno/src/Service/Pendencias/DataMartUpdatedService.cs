/*
 * Handles datamart-updated pendencies, of which only the AREA_CONTROLLED type is supported. For
 * each one it fetches the device GMT list from the manager and passes it, with the pendency id, to
 * CriarEventos.AtualizarAreaControl. Execute blocks the calling thread throughout and returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    internal class DataMartUpdatedService : IPendenciaServices
    {
        private CommunicationHTTP comHTTP;
        private CriarEventos createEvent;


        public DataMartUpdatedService(CommunicationHTTP comHTTP, CriarEventos createEvent)
        {
            this.comHTTP = comHTTP;
            this.createEvent = createEvent;
        }
        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                for (int j = 0; j < pendencys.DatamartUpdated.Count; j++)
                {
                    if (pendencys.DatamartUpdated[j].datamartObjectType.Equals("AREA_CONTROLLED"))
                    {
                        // Blocks five seconds before each supported item, so three AREA_CONTROLLED
                        // pendencies take at least 15 seconds.
                        Thread.Sleep(5000);

                        List<DeviceGmt> gmtList = comHTTP.GetGmt().Result;
                        createEvent.AtualizarAreaControl(pendencys.DatamartUpdated[j].pendencyId, gmtList);
                    }
                    else
                    {
                        // Any other type throws into the catch below, which also skips every item
                        // after it in the list, supported or not.
                        throw new Exception("Pendencia não implementada para esse Driver");
                    }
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
