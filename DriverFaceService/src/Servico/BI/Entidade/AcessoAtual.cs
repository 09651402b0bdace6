/*
 * Holds a card number together with a RespostaAcesso for the current access.
 */
using DriverFaceBrimeno.Entity;

namespace DriverFaceService.Servico.BI.Entidade
{
    public class AcessoAtual
    {
        public long CartaoAcesso { get; set; }
        public RespostaAcesso Resposta { get; set; }

    }
}
