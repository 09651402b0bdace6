/*
 * Event data for the photo part of a getuserinfo reply. NotificarRetornoUsuarioFoto passes the
 * RetornoFoto, the connection and the flag in that order here, though that method takes the flag
 * first.
 */
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.BI.Entidade;

namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarReceberUsuarioFoto : EventArgs
    {
        public RetornoFoto receberFoto { get; set; }
        public Mensagem Conexao { get; set; }
        public bool retorno { get; set; }

        public NotificarReceberUsuarioFoto(RetornoFoto receberFoto, Mensagem conexao, bool retorno)
        {
            this.receberFoto = receberFoto;
            Conexao = conexao;
            this.retorno = retorno;
        }


    }
}
