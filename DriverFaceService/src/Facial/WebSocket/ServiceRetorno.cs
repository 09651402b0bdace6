using System.Text.Json;
using DriverFaceService.Facial.BI.Entidade;
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.WebSocket.Eventos;
using DriverFaceService.Provedor.Entidade;
using DriverFaceService.Servico;
using Newtonsoft.Json.Linq;

namespace DriverFaceService.Facial.WebSocket;

/// <summary>
/// servico responsavel por tratar o retorno do leitor
/// </summary>
public class ServiceRetorno
{
    /// <summary>
    /// One connection per instance. Every notification raised from this object carries this same
    /// Mensagem.
    /// </summary>
    private Mensagem mensagem;
    private ServiceEventos retorno;
    public Dictionary<long, Usuario> mapUsuario;

    /// <summary>
    /// mapeamento de comandos para facilitar o tratamento do retorno do leitor
    /// </summary>
    private Dictionary<string, Action<JObject>> TiposRetorno;

    /// <summary>
    /// The keys must match the "ret" field sent by the reader exactly, since the lookup is
    /// case-sensitive. A reply whose ret is not listed makes ValidarComando throw
    /// KeyNotFoundException.
    /// </summary>
    private void IniciarTiposRetorno()
    {
        //mapa de funcoes para cada tipo de retorno do equipamento
        TiposRetorno = new Dictionary<string, Action<JObject>>()
        {
            {"getuserlist", ProcessarLista},
            {"getuserinfo", ProcessarRetornarUsuario},
            {"setuserinfo", ProcessarRespostaUsuario},
            {"deleteuser", ProcessarUsuarioRemovido},
            {"cleanuser", ProcessarCleanUser},
            {"getdevcap", ProcessarCapacidadeLeitor},
            {"enabledevice", ProcessarComandoSemEvento},
            {"disabledevice", ProcessarComandoSemEvento},
            {"opendoor", ProcessarComandoSemEvento},
            {"setdevinfo", ProcessarComandoSemEvento},
            {"setdevlock", ProcessarComandoSemEvento},
            {"settime", ProcessarComandoSemEvento},
            {"getalllog", ProcessarLogAll},
        };
    }

    private void ProcessarCleanUser(JObject json)
    {
        // The check is case-insensitive and textual, so "True" and true both match. A reply with
        // no result field throws NullReferenceException.
        if (json["result"].ToString().ToLower().Equals("true"))
            retorno.ExcluiuTodos(true, mensagem);
    }

    /// <summary>
    /// Método acessado pelo ComunicacaoLeitor para tratar os retornos do equipamento
    /// </summary>
    /// <param name="json">mensagem a ser processada</param>
    public void ValidarComando(JObject json)
    {
        // A missing "ret" field throws here before any handler runs, so callers must be ready for
        // exceptions.
        TiposRetorno[json["ret"].ToString()].Invoke(json);
    }

    public ServiceRetorno(Mensagem msg, ServiceEventos ret)
    {
        mensagem = msg;
        retorno = ret;
        IniciarTiposRetorno();
    }

    /// <summary>
    /// Processa o retorno da exclusao do usuario
    /// </summary>
    /// <param name="json"></param>
    private void ProcessarUsuarioRemovido(JObject json)
    {
        // Failed deletions raise no event, so subscribers never see a false result.
        if (json["result"].ToString().ToLower().Equals("true"))
        {
            using var del = JsonSerializer.Deserialize<RetornoUsuarioCartao>(json.ToString());
            retorno.NotificarExcluirUsuario(del.result, del, mensagem);
        }
    }

    /// <summary>
    /// Processa a resposta do setuserinfo
    /// </summary>
    /// <param name="json">resposta do leitor para o cadastro doo usuario</param>
    private void ProcessarRespostaUsuario(JObject json)
    {
        // Raised for both success and failure, and the reader's result is passed through
        // unchanged.
        using var usuario = JsonSerializer.Deserialize<RetornoUsuarioCartao>(json.ToString());
        retorno.NotificarCadastroUsuario(usuario.result, usuario, mensagem);
    }
    /// <summary>
    /// Processa a resposta do getuserinfo. Este comando sempre vai retornar em 2 etapas: 
    /// </summary>
    /// <param name="json">resposta do leitor no retorno comando</param>
    private void ProcessarRetornarUsuario(JObject json)
    {
        //esta parte retorna o objeto com todas as informacoes como face e nome. Primeira etapa para leitoress com modo de validacao por face
        if (json["backupnum"] == null || json["backupnum"].ToString().Equals(Convert.ToInt32(Enums.BackupNum.TodosDados).ToString()))
        {
            // The local shadows the retorno field, so this.retorno is needed to reach the events.
            using var retorno = JsonSerializer.Deserialize<RetornoUsuario>(json.ToString());
            this.retorno.NotificarReceberUsuarioLeitor(retorno);
        }

        // esta parte retorna apenas os dados do cartao sem o nome do usuario, segunda etapa para leitores cartao ou para completar as informacoes como nome do usuario
        else if (json["backupnum"] == null || json["backupnum"].ToString().Equals(Convert.ToInt32(Enums.BackupNum.Cartao).ToString()))
        {
            using var usu = JsonSerializer.Deserialize<RetornoUsuarioCartao>(json.ToString());
            // At most 12 digits keeps the parse well inside the range of long, whose maximum has
            // 19 digits. Longer ids are dropped silently.
            if (usu.enrollid.ToString().Length <= 12)
            {
                // Disposing after notification means subscribers must not keep u beyond their
                // handler.
                using (Usuario u = new Usuario())
                {
                    u.id = long.Parse(usu.enrollid.ToString());
                    u.nome = usu.name;
                    u.cartao = usu.record.ToString();
                    this.retorno.NotificarRetornoUsuario(usu.result, u, mensagem);
                }
            }
        }
        // esse payload retorna somente os dados da foto do usuario em base64
        if (json["backupnum"] == null || json["backupnum"].ToString().Equals(Convert.ToInt32(Enums.BackupNum.Foto).ToString()))
        {
            using var f = JsonSerializer.Deserialize<RetornoFoto>(json.ToString());
            retorno.NotificarRetornoUsuarioFoto(f.result, f, mensagem);
        }
    }

    /// <summary>
    /// lista de usuarios retornada pelo leitor
    /// </summary>
    /// <param name="json">lista de usuarios retornada pelo leitor</param>
    private void ProcessarLista(JObject json)
    {
        using var lista = JsonSerializer.Deserialize<RetornoLista>(json.ToString());
        retorno.NotificarListaRetorno(lista, mensagem);
    }

    /// <summary>
    /// informacoes sobe a capacidade do leitor
    /// </summary>
    /// <param name="json">retorno da capacidade do leitor</param>
    private void ProcessarCapacidadeLeitor(JObject json)
    {
        using var capacidade = JsonSerializer.Deserialize<RetornoCapacidadeLeitor>(json.ToString());
        retorno.NotificarCapacidadeLeitor(capacidade, mensagem);
    }
    private void ProcessarComandoSemEvento(JObject json)
    {
        // These replies are only written to the console, and no caller is told about them.
        Console.WriteLine(json.ToString());
    }
    private void ProcessarLogAll(JObject json)
    {
        using var res = JsonSerializer.Deserialize<RespostaLogsAcesso>(json.ToString());
        retorno.NotificarColetaAcessos(mensagem, res);
    }
}
