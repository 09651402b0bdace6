/*
 * Hands each collect-event pendency, in list order, to CriarEventos.NotificarColeta; the
 * dispositivo argument is not used. An exception, a null collectEvent list included, ends the loop
 * early and is only logged. Execute returns 0 however many items ran.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class CollectEventService : AbstractPendenciaService, IPendenciaServices
    {
        private CriarEventos createEvent;
        public CollectEventService(CriarEventos createEvent)
        {
            this.createEvent = createEvent;
        }

        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            try
            {
                for (int j = 0; j < pendencys.collectEvent.Count; j++)
                {
                    this.createEvent.NotificarColeta(pendencys.collectEvent[j]);
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de Coleta de Evento. [EventCollect]");
            }
            return 0;
        }
    }
}
