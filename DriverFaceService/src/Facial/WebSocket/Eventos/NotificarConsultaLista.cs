/*
 * Event data with a result flag that is read-only after construction and a connection that stays
 * settable.
 */
namespace DriverFaceService.Facial.WebSocket.Eventos;


public class NotificarConsultaLista : EventArgs
{
    private bool _retorno;
    public Mensagem Conexao { get; set; }
    public NotificarConsultaLista(bool retorno, Mensagem conexao)
    {
        _retorno = retorno;
        Conexao = conexao;
    }

    public bool Retorno
    {
        get => _retorno;
    }
}
