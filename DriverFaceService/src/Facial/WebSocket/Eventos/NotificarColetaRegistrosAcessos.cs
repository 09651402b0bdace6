/*
 * Event data carrying a getalllog reply and the connection it came from. The connection is exposed
 * as Cliente here, not Conexao as in the sibling classes.
 */
using DriverFaceService.Provedor.Entidade;
namespace DriverFaceService.Facial.WebSocket.Eventos;

public class NotificarColetaRegistrosAcessos : EventArgs
{
    public RespostaLogsAcesso RespostaAcessos { get; set; }
    public Mensagem Cliente { get; set; }

    public NotificarColetaRegistrosAcessos(Mensagem socketCliente, RespostaLogsAcesso respostaAcessos)
    {
        Cliente = socketCliente;
        RespostaAcessos = respostaAcessos;
    }
}
