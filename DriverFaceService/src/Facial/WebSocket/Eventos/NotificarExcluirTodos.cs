/*
 * Event data raised through OnExcluirTodos by ServiceEventos.ExcluiuTodos. Unlike most sibling
 * classes, Retorno has a public setter.
 */
namespace DriverFaceService.Facial.WebSocket.Eventos;

public class NotificarExcluirTodos : EventArgs
{
    private bool _retorno;
    public Mensagem Conexao { get; set; }
    public NotificarExcluirTodos(bool retorno, Mensagem conexao)
    {
        Retorno = retorno;
        Conexao = conexao;
    }

    public bool Retorno
    {
        get => _retorno;
        set => _retorno = value;
    }
}
