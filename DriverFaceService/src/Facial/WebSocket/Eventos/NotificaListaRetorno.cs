using DriverFaceService.Facial.Comando;

namespace DriverFaceService.Facial.WebSocket.Eventos;

/// <summary>
/// Carries the reply to getuserlist together with the connection it came from.
/// </summary>
public class NotificaListaRetorno : EventArgs
{
    private RetornoLista lista;
    public Mensagem Conexao { get; set; }
    /// <summary>
    /// retorno para notificar a quem consumir a livraria sobre a lista do leitor
    /// </summary>
    /// <param name="lista">retorno do comando getuserlist</param>
    public NotificaListaRetorno(RetornoLista lista, Mensagem conexao)
    {
        Conexao = conexao;
        Lista = lista;
    }

    public RetornoLista Lista
    {
        get => lista;
        set => lista = value;
    }
}
