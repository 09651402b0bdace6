/*
 * Removes people from the device given by dispositivo through CleanUsers, one call per
 * ExcludePhoto pendency, with its person id and an empty card string. Unlike ExcludeCardServices
 * it has no null check, so a null pendencys throws into the catch and returns 0.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    internal class ExcludePhotoService : AbstractPendenciaService, IPendenciaServices
    {
        private CriarEventos createEvent;
        public ExcludePhotoService(CriarEventos createEvent)
        {
            this.createEvent = createEvent;
        }
        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            int itens = 0;
            try
            {
                foreach (ExcludePhoto excludePhoto in pendencys.ExcludePhoto)
                {
                    itens++;
                    // The flag is true only on the final item, for example the second of two.
                    createEvent.CleanUsers(dispositivo, excludePhoto.PersonId, excludePhoto.PendencyId, itens == pendencys.ExcludePhoto.Count, "");
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de exclusão. [Manager/PendencyExcludePhoto]");
            }
            return itens;
        }
    }
}
