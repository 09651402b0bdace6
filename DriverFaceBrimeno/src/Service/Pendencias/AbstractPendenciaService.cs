/*
 * Reports the outcome of a single pendency back to the manager through CommunicationHTTP, either
 * as a success notice or as a removal without success. Each outcome is wrapped in a one-item list,
 * and a false reply from the server is only logged.
 */
using Newtonsoft.Json;
using DriverFaceBrimeno.Entity.Pendencys;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class AbstractPendenciaService
    {
        /// <summary>
        /// Async void, so callers cannot await it or see its result; they carry on before the
        /// notification completes.
        /// </summary>
        public async void FinalizePendency(CommunicationHTTP comHTTP, int pendencyId, bool success)
        {
            if (success)
            {
                PendencySuccess pendencySuccess = new PendencySuccess(pendencyId);
                var response = await comHTTP.SendNotifyPendencySuccess(new List<PendencySuccess>() { pendencySuccess });
                if (!response)
                {
                    new Utils().LogInfo("Não foi possível mandar a notificação das pendências com SUCESSO");
                }
            }
            else
            {
                PendencyRemove pendencyRemove = new PendencyRemove { pendencyId = pendencyId };
                await PendenciaNegada(comHTTP, new List<PendencyRemove>() { pendencyRemove });
            }
        }

        private static async Task PendenciaNegada(CommunicationHTTP comHTTP, List<PendencyRemove> lista)
        {
            var response = await comHTTP.FinalizarPendenciaSemSucesso(lista);
            if (!response)
            {
                new Utils().LogInfo("Não foi possível mandar a notificação das pendências com ERRO");
            }
        }
    }
}
