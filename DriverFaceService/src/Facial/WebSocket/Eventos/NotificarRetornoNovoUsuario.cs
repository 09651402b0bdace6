/*
 * Event data with a result flag and a Usuario, both read-only after construction, plus a settable
 * connection. ServiceEventos.NotificarRetornoNovoUsuario builds it for its own event, separate
 * from NotificarRetornoUsuario.
 */
using DriverFaceService.Facial.BI.Entidade;
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarRetornoNovoUsuario : EventArgs
    {
        private bool _retorno;
        public Mensagem Conexao { get; set; }
        private Usuario _user;

        public NotificarRetornoNovoUsuario(bool retorno, Usuario user, Mensagem conexao)
        {
            _retorno = retorno;
            _user = user;
            Conexao = conexao;
        }

        public bool Retorno
        {
            get => _retorno;
        }

        public Usuario User
        {
            get => _user;
        }
    }
}
