/*
 * Event data for one access record. ServiceEventos.NotificarAcessoLeitor passes the record first
 * and the reader connection second, exposed as AcessoLeitor and Conexao.
 */
using DriverFaceService.Provedor.Entidade;
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarRegistroAcesso : EventArgs
    {
        public RegistrosAcesso AcessoLeitor { get; set; }
        public Mensagem Conexao { get; set; }

        public NotificarRegistroAcesso(RegistrosAcesso acessoLeitor, Mensagem sktLeitor)
        {
            AcessoLeitor = acessoLeitor;
            this.Conexao = sktLeitor;
        }
    }
}
