using DriverFaceService.Facial.Comando;

namespace DriverFaceService.Facial.WebSocket.Eventos;

/// <summary>
/// Reply to getdevcap. Despite its name, Lista is a single capacity record.
/// </summary>
public class NotificaReceberCapacidadeLeitor : EventArgs
{
    private RetornoCapacidadeLeitor lista;
    public Mensagem Conexao { get; set; }
    /// <summary>
    /// retorno para notificar a quem consumir a livraria sobre a capacidade do leitor
    /// </summary>
    /// <param name="lista">retorno do comando getdevcap</param>
    public NotificaReceberCapacidadeLeitor(RetornoCapacidadeLeitor lista, Mensagem conexao)
    {
        Conexao = conexao;
        Lista = lista;
    }

    public RetornoCapacidadeLeitor Lista
    {
        get => lista;
        set => lista = value;
    }
}
