/*
 * Event data built by ServiceEventos.NotificarLeitorConectado. It holds the connection plus the
 * DadosLeitor record with reg, sn and devinfo, and both stay settable after construction.
 */
using DriverFaceService.Facial.Comando;
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarLeitorConectado : EventArgs
    {
        public Mensagem Conexao { get; set; }
        private DadosLeitor dados;

        public NotificarLeitorConectado(Mensagem conexao, DadosLeitor dados)
        {
            Conexao = conexao;
            Dados = dados;
        }

        public DadosLeitor Dados
        {
            get => dados;
            set => dados = value;
        }
    }
}
