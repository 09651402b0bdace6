/*
 * Event data for a setuserinfo reply, with a result flag, the connection and the deserialized
 * user-card reply. Retorno is fixed at construction, while Usuario and Conexao stay settable.
 */
using DriverFaceService.Facial.Comando;
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarCadastroUsuario : EventArgs
    {
        private bool _retorno;
        public Mensagem Conexao { get; set; }
        private RetornoUsuarioCartao usuario;

        /// <summary>
        /// The order here is flag, connection, user, while ServiceEventos.NotificarCadastroUsuario
        /// takes the user before the connection.
        /// </summary>
        public NotificarCadastroUsuario(bool retorno, Mensagem conexao, RetornoUsuarioCartao usuario)
        {
            this.Usuario = usuario;
            _retorno = retorno;
            Conexao = conexao;
        }

        public bool Retorno
        {
            get => _retorno;
        }

        public RetornoUsuarioCartao Usuario
        {
            get => usuario;
            set => usuario = value;
        }
    }
}
