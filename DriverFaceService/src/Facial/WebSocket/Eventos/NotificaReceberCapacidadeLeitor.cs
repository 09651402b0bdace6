using DriverFaceService.Facial.Comando;

namespace DriverFaceService.Facial.WebSocket.Eventos;

/// <summary>
/// Reply to getdevcap: one capacity record.
/// </summary>
public class NotificaReceberCapacidadeLeitor : EventArgs
{
    private RetornoCapacidadeLeitor capacidade;
    public Mensagem Conexao { get; set; }
    /// <summary>
    /// retorno para notificar a quem consumir a livraria sobre a capacidade do leitor
    /// </summary>
    /// <param name="capacidade">retorno do comando getdevcap</param>
    public NotificaReceberCapacidadeLeitor(RetornoCapacidadeLeitor capacidade, Mensagem conexao)
    {
        Conexao = conexao;
        Capacidade = capacidade;
    }

    public RetornoCapacidadeLeitor Capacidade
    {
        get => capacidade;
        set => capacidade = value;
    }
}
