/*
 * Removes cards from the device given by dispositivo, with one CleanUsers call per ExcludeCard
 * pendency, -1 in the person argument and the card number last. Returns how many items were
 * started.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{

    public class ExcludeCardServices : AbstractPendenciaService, IPendenciaServices
    {
        private CriarEventos createEvent;

        public ExcludeCardServices(CriarEventos createEvent)
        {
            this.createEvent = createEvent;
        }
        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            int itens = 0;
            try
            {
                if (pendencys != null)
                {
                    foreach (ExcludeCard excludeCard in pendencys.ExcludeCard)
                    {
                        itens++;
                        // itens rises before the call, so for three cards the last-item flag reads
                        // false, false, true, and an item whose call throws still counts in the
                        // returned total.
                        createEvent.CleanUsers(dispositivo, -1, excludeCard.PendencyId, itens == pendencys.ExcludeCard.Count, excludeCard.Card);
                    }
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de excluir cartão. [Manager/PendencyExcludeCard]");
            }
            return itens;
        }
    }
}
