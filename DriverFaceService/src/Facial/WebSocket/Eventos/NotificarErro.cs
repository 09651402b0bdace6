/*
 * Event data for ServiceEventos.NotificarErro. Retorno holds the flag that method receives as
 * conectado, fixed at construction, next to the connection.
 */
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarErro : EventArgs
    {
        private bool _retorno;
        public Mensagem Conexao { get; set; }
        public NotificarErro(bool retorno, Mensagem conexao)
        {
            _retorno = retorno;
            Conexao = conexao;
        }

        public bool Retorno
        {
            get => _retorno;
        }
    }
}
