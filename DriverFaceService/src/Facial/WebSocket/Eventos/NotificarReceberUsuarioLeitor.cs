/*
 * Event data holding only a RetornoUsuario. Unlike its siblings it carries no connection to show
 * which reader replied.
 */
using DriverFaceService.Facial.Comando;
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarReceberUsuarioLeitor : EventArgs
    {
        public RetornoUsuario retornoUsuario { get; set; }

        public NotificarReceberUsuarioLeitor(RetornoUsuario retornoUsuario)
        {
            this.retornoUsuario = retornoUsuario;
        }
    }
}
