/*
 * Turns reader replies into .NET events. Each Notificar method wraps its arguments in the matching
 * class from the Eventos namespace and raises the matching event, with typeof(ComunicacaoLeitor)
 * as sender. ServiceRetorno calls several of these after parsing a reply. Handlers run
 * synchronously inside try/catch. With no subscriber nothing happens, and any exception, including
 * one thrown by a handler, is logged through Utils.Erro instead of reaching the caller.
 */
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.BI.Entidade;
using DriverFaceService.Facial.WebSocket.Eventos;
using DriverFaceService.Servico;
using DriverFaceService.Servico.Online;
using DriverFaceService.Provedor.Entidade;

namespace DriverFaceService.Facial.WebSocket
{
    /// <summary>
    /// Events are per instance, so handlers must attach to the same object that ServiceRetorno
    /// receives in its constructor, or they are never called.
    /// </summary>
    public class ServiceEventos
    {
        //Eventos para notificar toda a classe ComunicacaoLeitor
        public event EventHandler<NotificarStatusEquipamentoEventArgs>? OnNotificarStatusEquipamento;
        /// <summary>
        /// Each event is null until a handler attaches. C# lets only this class raise them, so
        /// outside code reaches subscribers only through the methods below.
        /// </summary>
        public event EventHandler<NotificarLeitorConectado>? OnNotificarLeitorConectado;
        public event EventHandler<NotificarCadastroUsuario>? OnNotificarCadastroUsuario;
        public event EventHandler<NotificarReceberUsuarioLeitor>? OnNotificarReceberUsuarioLeitor;
        public event EventHandler<NotificarRegistroAcesso>? OnNotificarRegistroAcesso;
        public event EventHandler<NotificarExcluirTodos>? OnExcluirTodos;
        public event EventHandler<NotificaListaRetorno>? OnNotificaListaRetorno;
        public event EventHandler<NotificaReceberCapacidadeLeitor>? OnNotificaReceberCapacidadeLeitor;
        public event EventHandler<NotificarRetornoUsuario>? OnNotificarRetornoUsuario;
        public event EventHandler<NotificarReceberUsuarioFoto>? OnNotificarReceberFoto;
        public event EventHandler<NotificarRetornoNovoUsuario>? OnNotificarRetornoNovoUsuario;
        public event EventHandler<NotificarHabilitarDispositivo>? OnNotificarHabilitarDispositivo;
        public event EventHandler<NotificarExcluirUsuario>? OnNotificarExcluirUsuario;
        public event EventHandler<NotificarErro>? OnNotificarErro;
        public event EventHandler<NotificarColetaRegistrosAcessos>? OnNotificarColeta;
        /// <summary>
        /// The sender is the Type object of ComunicacaoLeitor, not an instance, so handlers get the
        /// reader connection from args.Conexao rather than from sender.
        /// </summary>
        public void NotificarStatusEquipamento(bool conectado, Mensagem conexao)
        {
            try
            {
                var args = new NotificarStatusEquipamentoEventArgs(conectado, conexao);
                OnNotificarStatusEquipamento?.Invoke(typeof(ComunicacaoLeitor), args);
            }
            catch (Exception ex)
            {
                // Only the stack trace goes to the log, not ex.Message.
                Utils.Erro(" Não gerou evento NotificarStatusEquipamento \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// ServiceRetorno.ProcessarLogAll deserializes a getalllog reply into RespostaLogsAcesso
        /// and calls this.
        /// </summary>
        public void NotificarColetaAcessos(Mensagem msg, RespostaLogsAcesso dados)
        {
            try
            {
                var args = new NotificarColetaRegistrosAcessos(msg, dados);
                // If one handler throws, multicast invocation stops there, so later handlers of
                // this event are skipped and the exception is only logged.
                if (OnNotificarColeta != null)
                {
                    OnNotificarColeta.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarAddEquipamento \n\r" + ex.StackTrace, "");
            }
        }
        public void NotificarLeitorConectado(Mensagem msg, DadosLeitor dados)
        {
            try
            {
                var args = new NotificarLeitorConectado(msg, dados);
                if (OnNotificarLeitorConectado != null)
                {
                    OnNotificarLeitorConectado.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarAddEquipamento \n\r" + ex.StackTrace, "");
            }
        }
        public void NotificarAcessoLeitor(Mensagem msg, RegistrosAcesso dados)
        {
            try
            {
                // The args constructor takes the record before the connection, the reverse of this
                // method's parameter order.
                var args = new NotificarRegistroAcesso(dados, msg);
                if (OnNotificarRegistroAcesso != null)
                {
                    OnNotificarRegistroAcesso.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarAddEquipamento \n\r" + ex.StackTrace, "");
            }
        }

        /// <summary>
        /// ServiceRetorno.ProcessarRespostaUsuario calls this for every setuserinfo reply, success
        /// or not, so handlers read args.Retorno to tell the two apart.
        /// </summary>
        public void NotificarCadastroUsuario(bool retorno, RetornoUsuarioCartao usuario, Mensagem conexao)
        {
            try
            {
                // The args constructor takes the connection before the user.
                NotificarCadastroUsuario args = new NotificarCadastroUsuario(retorno, conexao, usuario);
                if (OnNotificarCadastroUsuario != null)
                {
                    OnNotificarCadastroUsuario.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarCadastroUsuario \n\r" + ex.StackTrace, "");
            }
        }

        /// <summary>
        /// ServiceRetorno.ProcessarUsuarioRemovido calls this only after the reply's result text is
        /// true, so a failed deletion raises no event from that path.
        /// </summary>
        public void NotificarExcluirUsuario(bool retorno, RetornoUsuarioCartao usuario, Mensagem conexao)
        {
            try
            {
                NotificarExcluirUsuario args = new NotificarExcluirUsuario(retorno, conexao, usuario);
                if (OnNotificarExcluirUsuario != null)
                {
                    OnNotificarExcluirUsuario.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarExcluirUsuario \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// Raised for the card part of a getuserinfo reply. ServiceRetorno builds the Usuario from
        /// enrollid, name and record, skips this when enrollid has more than 12 characters, and
        /// disposes the user right after this returns.
        /// </summary>
        public void NotificarRetornoUsuario(bool retorno, Usuario user, Mensagem conexao)
        {
            try
            {
                NotificarRetornoUsuario args = new NotificarRetornoUsuario(retorno, user, conexao);
                if (OnNotificarRetornoUsuario != null)
                {
                    OnNotificarRetornoUsuario.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarRetornoUsuario \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// Raised for the photo part of a getuserinfo reply. The flag comes first here but last in
        /// the args constructor.
        /// </summary>
        public void NotificarRetornoUsuarioFoto(bool retorno, RetornoFoto user, Mensagem conexao)
        {
            try
            {
                NotificarReceberUsuarioFoto args = new NotificarReceberUsuarioFoto(user, conexao, retorno);
                if (OnNotificarReceberFoto != null)
                {
                    OnNotificarReceberFoto.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarRetornoUsuario \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// Same payload as NotificarRetornoUsuario but on a separate event, so subscribers of one
        /// never receive the other's calls.
        /// </summary>
        public void NotificarRetornoNovoUsuario(bool retorno, Usuario user, Mensagem conexao)
        {
            try
            {
                NotificarRetornoNovoUsuario args = new NotificarRetornoNovoUsuario(retorno, user, conexao);
                if (OnNotificarRetornoNovoUsuario != null)
                {
                    OnNotificarRetornoNovoUsuario.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarRetornoNovoUsuario \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// Carries the getuserlist reply deserialized by ServiceRetorno.ProcessarLista, which
        /// disposes it once handlers return.
        /// </summary>
        public void NotificarListaRetorno(Facial.Comando.RetornoLista lista, Mensagem conexao)
        {
            try
            {
                NotificaListaRetorno args = new NotificaListaRetorno(lista, conexao);
                if (OnNotificaListaRetorno != null)
                {
                    OnNotificaListaRetorno.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento OnNotificaListaRetorno \n\r" + ex.StackTrace, "");
            }
        }
        public void NotificarCapacidadeLeitor(RetornoCapacidadeLeitor capacidade, Mensagem conexao)
        {
            try
            {
                NotificaReceberCapacidadeLeitor args = new NotificaReceberCapacidadeLeitor(capacidade, conexao);
                if (OnNotificaReceberCapacidadeLeitor != null)
                {
                    OnNotificaReceberCapacidadeLeitor.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento OnNotificaReceberCapacidadeLeitor \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// The conectado parameter ends up in args.Retorno.
        /// </summary>
        public void NotificarErro(bool conectado, Mensagem conexao)
        {
            try
            {
                var args = new NotificarErro(conectado, conexao);
                OnNotificarErro?.Invoke(typeof(ComunicacaoLeitor), args);
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento NotificarErro \n\r" + ex.StackTrace, "");
            }
        }
        /// <summary>
        /// No connection is passed, so handlers of the full getuserinfo record cannot tell from the
        /// args which reader sent it.
        /// </summary>
        public void NotificarReceberUsuarioLeitor(RetornoUsuario retornoUsuario)
        {
            try
            {
                NotificarReceberUsuarioLeitor args = new NotificarReceberUsuarioLeitor(retornoUsuario);
                if (OnNotificarReceberUsuarioLeitor != null)
                {
                    OnNotificarReceberUsuarioLeitor.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento OnNotificarReceberUsuarioLeitor \n\r" + ex.StackTrace, "");
            }
        }

        /// <summary>
        /// Internal, so only this assembly can raise OnExcluirTodos.
        /// ServiceRetorno.ProcessarCleanUser calls it only when a cleanuser reply's result is true,
        /// and always passes true.
        /// </summary>
        internal void ExcluiuTodos(bool retorno, Mensagem conexao)
        {
            try
            {
                NotificarExcluirTodos args = new NotificarExcluirTodos(retorno, conexao);
                if (OnExcluirTodos != null)
                {
                    OnExcluirTodos.Invoke(typeof(ComunicacaoLeitor), args);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(" Não gerou evento OnNotificarReceberUsuarioLeitor \n\r" + ex.StackTrace, "");
            }
        }
    }
}
