/*
 * Runs the WebSocket server that face readers connect to, and handles each message type they send.
 * All sessions share one ServiceEventos whose events are wired to handlers here. Each handler
 * finds the configured LeitorFacial by the peer IP (or by serial in one case) and works on that
 * reader's state. Each reader has a queue, lstComandosCadastro, built from pending records in the
 * local SQLite store. ExecutarComando sends the head of the queue once; the reply handlers remove
 * that head, delete its pending record and call ExecutarComando again, so commands go out one at a
 * time. Access records near the current UTC time are checked online through the manager and
 * answered with allow or deny; older records are acknowledged and reported as offline
 * notifications.
 */
using DriverFaceService.DA;
using DriverFaceService.Facial;
using DriverFaceService.Facial.BI.Entidade;
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.WebSocket;
using DriverFaceService.Facial.WebSocket.Eventos;
using DriverFaceService.Provedor;
using DriverFaceService.Provedor.Entidade;
using DriverFaceService.Servico.BI.Entidade;
using static DriverFaceService.Servico.BI.Entidade.Extensiveis;
using DriverFaceBrimeno.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp.Server;

namespace DriverFaceService.Servico.Online
{
    /// <summary>
    /// Keeps the one server instance and the handlers bound to it. Per-reader state (connection,
    /// queue, clock offset, door state) lives on the LeitorFacial objects held by
    /// OnlineControllerFace, and these handlers change it in place.
    /// </summary>
    public class ComunicacaoLeitor
    {

        #region Variaveis e propriedades


        /// <summary>
        /// Serial used for the log lines that belong to no reader.
        /// </summary>
        public const string LEITOR_VAZIO = "";

        /// <summary>
        /// Created in AbrirPortaComunicacao. If FecharPortaComunicacao runs before that, it throws
        /// inside its try, and the error is only logged.
        /// </summary>
        private WebSocketServer wssv;
        private readonly Mutex mutex = new Mutex();
        /// <summary>
        /// Set to false at the start of shutdown. The session factory reads it each time a Mensagem
        /// is built, so sessions opened after that point get false.
        /// </summary>
        private bool aceitaConexao = true;

        /// <summary>
        /// Lock object for OnCadastroUsuario, so that enrolment replies from any reader change the
        /// queues one at a time.
        /// </summary>
        private readonly object locker = new object();
        private bool aguardandoUsuario;
        private int cartaoPedidos;
        private int biometriaPedidas;
        private int cartaoRecebidos;
        private int biometriaRecebidas;

        /// <summary>
        /// The Mensagem constructor gets the value current at the moment each new connection is
        /// accepted.
        /// </summary>
        public bool AceitaConexao
        {
            get
            {
                return aceitaConexao;
            }
        }
        #endregion

        #region Eventos        
        /// <summary>
        /// Sends a DesabilitarLeitor for the reader's serial straight to its connection, outside
        /// the enrolment queue. Leitor.Cliente must already be set by OnLeitorConectado. Failures
        /// are logged and then rethrown to the caller.
        /// </summary>
        public void BloquearDispositivo(LeitorFacial leitor)
        {
            try
            {
                DesabilitarLeitor cmd = new DesabilitarLeitor();
                // MontarComando returns the filled command, which replaces the empty instance.
                cmd = cmd.MontarComando<DesabilitarLeitor>(leitor.NumeroSerial);
                leitor.Cliente.enviarComando(cmd);
            }
            catch (Exception ex)
            {
                Utils.Erro("Não foi possível enviar o comando data hora " + ex.Message, "");
                throw;
            }
        }
        /// <summary>
        /// Same as BloquearDispositivo but with HabilitarLeitor. Failures are logged and rethrown.
        /// </summary>
        public void DesbloquearDispositivo(LeitorFacial leitor)
        {
            try
            {
                HabilitarLeitor cmd = new HabilitarLeitor();
                cmd = cmd.MontarComando<HabilitarLeitor>(leitor.NumeroSerial);
                leitor.Cliente.enviarComando(cmd);
            }
            catch (Exception ex)
            {
                Utils.Erro("Não foi possível enviar o comando data hora " + ex.Message, "");
                throw;
            }
        }

        /// <summary>
        /// Maps each pending record to a command by IdTipoComando. comando is not reset for each
        /// record. A record of any other type keeps the previous command, and the duplicate check
        /// then drops it. Example: record Id 5 (EnviarFaces) then record Id 6 (unknown type). After
        /// the second record comando still has id 5, which is already listed, so only one command
        /// is returned.
        /// </summary>
        private List<Comandos> GerarComandosCadastro(List<DriverFaceCadastro> listFacialCadastroPendentes, string numeroSerial)
        {
            var comandos = new List<Comandos>();
            Comandos comando = null;
            foreach (var item in listFacialCadastroPendentes)
            {
                switch (item.IdTipoComando)
                {
                    case (int)Constantes.TipoManutencao.EnviarFaces: // INCLUIR                        
                        comando = GerarComandoEnvio(item);
                        break;
                    case (int)Constantes.TipoManutencao.ExcluirFaces: // EXCLUIR                        
                        comando = GerarComandoExclusao(item);
                        break;
                    case (int)Constantes.TipoManutencao.excluirTodos: // EXCLUSÃO TODOS                        
                        comando = GerarComandoExclusaoTodos(item);
                        break;
                }

                // Removes duplicates by pending-record id; the first command for each id wins. A
                // null result from an unmatched first record is skipped.
                if (comando != null && !comandos.Exists(a => a.idComandoPendente == comando.idComandoPendente))
                {
                    comandos.Add(comando);
                }

            }

            return comandos;
        }

        /// <summary>
        /// Builds a RemoverTodos from IdUsuario. It carries the pending record Id, so the reply
        /// handler can delete that record from the store.
        /// </summary>
        private Comandos GerarComandoExclusaoTodos(DriverFaceCadastro dado)
        {
            RemoverTodos cmdremover = new RemoverTodos();
            cmdremover = cmdremover.MontarComando<RemoverTodos>(dado.IdUsuario);
            cmdremover.idComandoPendente = dado.Id;
            return cmdremover;
        }

        /// <summary>
        /// Builds an ExcluirUsuario for the record's user. The pending Id is set after building, so
        /// the reply handler can delete the record.
        /// </summary>
        private Comandos GerarComandoExclusao(DriverFaceCadastro dado)
        {
            ExcluirUsuario cmdremover = new ExcluirUsuario();
            cmdremover = cmdremover.MontarComando<ExcluirUsuario>(dado.IdUsuario);
            cmdremover.idComandoPendente = dado.Id;
            return cmdremover;
        }

        /// <summary>
        /// Builds an EnviarUsuario from the whole record as it stands, with no photo download.
        /// Compare gerarComandoEnvioAsync.
        /// </summary>
        private Comandos GerarComandoEnvio(DriverFaceCadastro dado)
        {
            Comandos cmdenviar = new EnviarUsuario();
            cmdenviar.idComandoPendente = dado.Id;
            cmdenviar = cmdenviar.MontarComando<EnviarUsuario>(dado);
            return cmdenviar;
        }

        /// <summary>
        /// Shuts the server down. It stops new sessions from accepting, lowers the wait times so
        /// close handshakes don't hang, force-closes every open session on every service path, then
        /// stops the server. Any exception is logged and not rethrown.
        /// </summary>
        public void FecharPortaComunicacao()
        {
            try
            {
                aceitaConexao = false;
                Utils.Erro("Iniciou fechamento", "");
                // The server waits 2 seconds and each service 1 second, down from the 30 seconds
                // set at start.
                wssv.WaitTime = TimeSpan.FromSeconds(2);
                wssv.WebSocketServices.WaitTime = new TimeSpan(0, 0, 1);

                foreach (var path in wssv.WebSocketServices.Paths)
                {
                    var sessions = wssv.WebSocketServices[path].Sessions;
                    // IDs is read once per path. Sessions that appear during the loop are handled
                    // by the Stop call below.
                    foreach (var id in sessions.IDs)
                    {
                        var session = sessions[id];
                        var socket = session.Context.WebSocket;
                        socket.Close(WebSocketSharp.CloseStatusCode.Abnormal, "Forçado");
                    }
                }
                // Stop ends the listener and any sessions still left after the loop.
                wssv.Stop(WebSocketSharp.CloseStatusCode.Abnormal, "Forçado");
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Public async overload used by OnLeitorConectado and ExecutarComando to refill a reader's
        /// queue from the store. It adds UsuarioSemFoto to the types the private overload handles.
        /// The same carry-over applies: a record of an unlisted type reuses the previous command
        /// and is dropped as a duplicate.
        /// </summary>
        public async Task<List<Comandos>> GerarComandosCadastro(List<DriverFaceCadastro> listFacialCadastroPendentes)
        {
            var comandos = new List<Comandos>();

            Comandos comando = null;
            foreach (var item in listFacialCadastroPendentes)
            {
                switch (item.IdTipoComando)
                {
                    case (int)Constantes.TipoManutencao.EnviarFaces: // INCLUIR                        
                        // Each photo download is awaited before the next record, so the commands
                        // keep the order of the input list.
                        comando = await gerarComandoEnvioAsync(item);
                        break;
                    case (int)Constantes.TipoManutencao.UsuarioSemFoto: // Atualizar                        
                        comando = gerarComandoSemFoto(item);
                        break;
                    case (int)Constantes.TipoManutencao.ExcluirFaces: // EXCLUIR                        
                        comando = gerarComandoExclusao(item);
                        break;
                    case (int)Constantes.TipoManutencao.excluirTodos: // EXCLUSÃO TODOS                        
                        comando = gerarComandoExclusaoTodos(item);
                        break;
                }

                // Deduplicates by pending-record id, keeping the first command for each id.
                if (comando != null && !comandos.Exists(a => a.idComandoPendente == comando.idComandoPendente))
                {
                    comandos.Add(comando);
                }

            }

            return comandos;
        }

        /// <summary>
        /// Same as GerarComandoExclusaoTodos: a RemoverTodos tagged with the pending record Id.
        /// </summary>
        private Comandos gerarComandoExclusaoTodos(DriverFaceCadastro dado)
        {
            RemoverTodos cmdremover = new RemoverTodos();
            cmdremover = cmdremover.MontarComando<RemoverTodos>(dado.IdUsuario);
            cmdremover.idComandoPendente = dado.Id;
            return cmdremover;
        }

        /// <summary>
        /// Public form of the ExcluirUsuario builder. It is tagged with the pending Id so that
        /// RemoverComandoExcluirEnviado can delete the record when the reader confirms.
        /// </summary>
        public Comandos gerarComandoExclusao(DriverFaceCadastro dado)
        {
            ExcluirUsuario cmdremover = new ExcluirUsuario();
            cmdremover = cmdremover.MontarComando<ExcluirUsuario>(dado.IdUsuario);
            cmdremover.idComandoPendente = dado.Id;
            return cmdremover;            
        }

        /// <summary>
        /// Changes the record passed in. When urlPhoto is set, the downloaded bytes replace foto.
        /// TemFoto becomes true only for a non-null, non-empty result, so a failed or empty
        /// download sends the user without a face. With no URL, foto and TemFoto stay as loaded.
        /// </summary>
        private async Task<Comandos> gerarComandoEnvioAsync(DriverFaceCadastro dado)
        {
            Comandos cmdenviar = new EnviarUsuario();
            cmdenviar.idComandoPendente = dado.Id;
            if (!string.IsNullOrEmpty(dado.urlPhoto))
            {
                dado.foto = await Utils.DownloadImageAsync(dado.urlPhoto);
                dado.TemFoto = dado.foto != null && dado.foto.Length > 0;
            }
            
            return cmdenviar.MontarComando<EnviarUsuario>(dado);
        }

        /// <summary>
        /// Forces an empty photo and TemFoto false on the record before building, so the user is
        /// sent without a face whatever photo data it held.
        /// </summary>
        private Comandos gerarComandoSemFoto(DriverFaceCadastro dado)
        {
            Comandos cmdenviar = new EnviarUsuario();
            cmdenviar.idComandoPendente = dado.Id;            
            
            dado.foto = new byte[0];
            dado.TemFoto = false;
            cmdenviar = cmdenviar.MontarComando<EnviarUsuario>(dado);
            return cmdenviar;
        }

        /// <summary>
        /// Builds a normal EnviarUsuario, then overwrites admin, pwd, record and backupnum.
        /// Convert.ToInt32 turns "1234" into 1234 and null into 0. It throws FormatException for
        /// non-digits and OverflowException beyond the int range, and this method does not catch
        /// either.
        /// </summary>
        public Comandos GerarEnvioUsuarioSenhaAdmin(DriverFaceCadastro dado, string senha)
        {
            EnviarUsuario cmdenviar = new EnviarUsuario();
            cmdenviar.idComandoPendente = dado.Id;
            cmdenviar = cmdenviar.MontarComando<EnviarUsuario>(dado);
            cmdenviar.admin = 1;
            cmdenviar.pwd = Convert.ToInt32(senha);
            cmdenviar.record = "0";
            cmdenviar.backupnum = 0;
            return cmdenviar;
        }

        /// <summary>
        /// Registers one ServiceEventos that all sessions share, builds the server and starts it.
        /// Returns false, after logging, if any step throws, for example when the port cannot be
        /// bound.
        /// </summary>
        public async Task<bool> AbrirPortaComunicacao(int porta)
        {
            try
            {
                // One shared instance, so every handler below receives events from every connected
                // reader and must find the reader itself.
                ServiceEventos serviceEventos = new ServiceEventos();
                serviceEventos.OnNotificarLeitorConectado += OnLeitorConectado;
                serviceEventos.OnNotificarRegistroAcesso += Leitor_VerificarAcesso;
                serviceEventos.OnNotificarCadastroUsuario += OnCadastroUsuario;
                serviceEventos.OnNotificaListaRetorno += OnTratalistaRetorno;
                serviceEventos.OnNotificaReceberCapacidadeLeitor += OnReceberCapacidadeLeitor;
                serviceEventos.OnNotificarReceberUsuarioLeitor += OnUsuarioRecebidoLeitor;
                serviceEventos.OnNotificarExcluirUsuario += OnNotificarExcluirFuncionario;
                serviceEventos.OnExcluirTodos += OnExcluirTodos;
                serviceEventos.OnNotificarRetornoUsuario += OnRetornoUsuario;
                serviceEventos.OnNotificarRetornoNovoUsuario += OnRetornoNovoUsuario;
                serviceEventos.OnNotificarReceberFoto += OnReceberUsuarioFoto;
                serviceEventos.OnNotificarErro += ServiceEventos_OnNotificarErro;
                serviceEventos.OnNotificarColeta += ServiceEventos_OnNotificarColeta;
                // Listens on ConfiguracoesGerais.PortaLeitorFacial.
                wssv = new WebSocketServer(ConfiguracoesGerais.PortaLeitorFacial);
                // The factory runs once per incoming connection on the "/pub/chat" path. Each
                // session gets the shared event source and the AceitaConexao value at that moment.
                wssv.AddWebSocketService<Mensagem>("/pub/chat", () => new Mensagem(serviceEventos, AceitaConexao));

                wssv.Stop();
                await Task.Delay(30);
                // While running, services wait up to 30 seconds. FecharPortaComunicacao lowers
                // this to one second before it forces closes.
                wssv.WebSocketServices.WaitTime = new TimeSpan(0, 0, 30);
                wssv.Start();

                return true;
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
                return false;
            }
        }
        /// <summary>
        /// Handles a batch of stored records collected from a reader. Each record's local time is
        /// converted to UTC and queued as an offline notification. The batch goes to the manager in
        /// one call, and a ReceberLogAcesso then asks for the next batch. The loop continues until
        /// a reader sends an empty batch, which ends the reader's current pendency. An unknown IP
        /// does nothing.
        /// </summary>
        private void ServiceEventos_OnNotificarColeta(object sender, NotificarColetaRegistrosAcessos e)
        {
            // Captured before any parsing, so the catch can still close the pendency when a record
            // fails.
            int pendencia = 0;
            try
            {
                List<NotificarAcesso> lista = new List<NotificarAcesso>();
                var enderecoIP = e.Cliente.Ip;
                LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
                if (leitor != null)
                {
                    pendencia = leitor.PendenciaAtual;
                    if (e.RespostaAcessos.Record != null && e.RespostaAcessos.Record.Count > 0)
                    {
                        for (int i = 0; i < e.RespostaAcessos.Record.Count; i++)
                        {
                            // Fills Gmt from the integrated device only when it is still 0, so
                            // calling it again for each record changes nothing after the first
                            // fill.
                            VerificarGMTLeitor(leitor);
                            // Time must be exactly "yyyy-MM-dd HH:mm:ss", or a FormatException
                            // goes to the catch. Gmt is in minutes and is subtracted: a local
                            // 10:30:00 with Gmt -180 becomes 13:30:00 UTC.
                            DateTime dataHoraLeitor = DateTime.ParseExact(e.RespostaAcessos.Record[i].Time, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).AddMinutes(-1 * leitor.Gmt);
                            VerificarGMTLeitor(leitor);
                            lista.Add(GerarNotificacaoOffLine(leitor, e.RespostaAcessos.Record[i].EnrollId, dataHoraLeitor));
                        }
                        if (lista.Count > 0)
                        {
                            OnlineControllerFace.GetInstance().manager.NotificarAcesso(lista);
                        }
                        // Asks the reader for its next batch. The reply comes back to this
                        // handler.
                        ReceberLogAcesso cmd = new ReceberLogAcesso();
                        leitor.Cliente.enviarComando(cmd);
                    }
                    else
                    {
                        // An empty or missing record list closes the pendency that was in
                        // progress.
                        OnlineControllerFace.GetInstance().manager.FinalizePendency(leitor.PendenciaAtual, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // A pendency of 0 means the reader was never found, so there is nothing to close.
                if (pendencia != 0)
                {
                    OnlineControllerFace.GetInstance().manager.FinalizePendency(pendencia, true);
                }
                Utils.Erro(ex, "");
            }
        }
        /// <summary>
        /// async void: control returns to the caller at the delay. After 3 seconds the device
        /// status is reported with all three flags true. Exceptions after the await can only be
        /// logged here.
        /// </summary>
        public async void SolicitarPendenciasLeitorOnline(LeitorFacial leitor)
        {
            try
            {
                if (leitor != null)
                {
                    await Task.Delay(3000);
                    OnlineControllerFace.GetInstance().manager.NotifyStatusDevice(leitor.Id, true, true, true);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }
        /// <summary>
        /// Handles records sent as they happen. Door and Catraca_Easy readers have each record
        /// checked: ValidarAcessoPorta when the door sensor is controlled, ValidarAcesso otherwise.
        /// Offline records are sent together at the end. Other device types are only acknowledged.
        /// An unknown IP does nothing, and any exception is logged with no acknowledgement sent.
        /// </summary>
        private void Leitor_VerificarAcesso(object sender, NotificarRegistroAcesso e)
        {
            try
            {
                string enderecoIP = e.Conexao.Ip;
                LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
                if (leitor != null)
                {
                    // Also loads and caches DispositivoIntegrado. The validation and message
                    // lookup below depend on it.
                    var readerFacial = BuscarFacial(leitor);
                    var readerPortaria = leitor?.DispositivoIntegrado?.extensibleConfiguration?.extensiblePropertyList.Find(a => a.key.ToUpper().Equals("TIPO"));
                    if (leitor.TipoEquipamento == Tipo.Porta || leitor.TipoEquipamento == Tipo.Catraca_Easy)
                    {

                        List<NotificarAcesso> lista = new List<NotificarAcesso>();
                        foreach (var item in e.AcessoLeitor.record)
                        {
                            long cartao = item.enrollid;

                            // dataHoraLeitor stays in reader-local time and is echoed back to the
                            // reader. dataHora is the UTC value used for the freshness test and
                            // for notifications.
                            DateTime dataHoraLeitor = DateTime.ParseExact(item.time, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                            VerificarGMTLeitor(leitor);
                            DateTime dataHora = dataHoraLeitor.AddMinutes(-1 * leitor.Gmt);
                            if (!leitor.ControlaSensorPorta)
                            {
                                ValidarAcesso(e, leitor, readerFacial, lista, cartao, dataHoraLeitor, dataHora);
                            }
                            else
                            {
                                // readerFacial.Id is read here. If no facial reader was found,
                                // this throws into the outer catch, which logs it.
                                ValidarAcessoPorta(leitor, readerFacial.Id, e.AcessoLeitor.logindex, lista, item, dataHoraLeitor, dataHora);
                            }
                        }

                        // Offline records are reported in one call. If none were collected, the
                        // message's logindex is still acknowledged once here.
                        if (lista.Count > 0)
                        {
                            OnlineControllerFace.GetInstance().manager.NotificarAcesso(lista);
                        }
                        else
                        {
                            ResponderSendLogGenerico(leitor, e.AcessoLeitor.logindex);
                        }

                    }
                    else
                    {
                        // One acknowledgement for the message's logindex, however many records it holds.
                        if (e.AcessoLeitor.record.Any())
                        {
                            ResponderSendLogGenerico(leitor, e.AcessoLeitor.logindex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        /// <summary>
        /// Splits by freshness. A UTC event time within 3 seconds of now, in either direction, is
        /// checked online; anything else is treated as offline. Example: reader 10:00:02 with Gmt
        /// -180 gives 13:00:02 UTC. If UtcNow is 13:00:04, the gap is 2000 ms and the record goes
        /// online. At 13:00:06 it is offline.
        /// </summary>
        private void ValidarAcesso(NotificarRegistroAcesso e, LeitorFacial leitor, Reader readerFacial, List<NotificarAcesso> lista, long cartao, DateTime dataHoraLeitor, DateTime dataHora)
        {
            if (Math.Abs(dataHora.Subtract(DateTime.UtcNow).TotalMilliseconds) < 3000)
            {
                if (cartao != 0)
                {
                    // Blocks this event thread until the manager decides. The reader gets its
                    // answer only after that.
                    var respostaAcesso = OnlineControllerFace.GetInstance().manager.SolicitarAcesso(readerFacial.Id, cartao).Result;
                    // The access is reported only when the allow/deny reply was actually written
                    // to an open connection.
                    if (LiberarAcesso(leitor, respostaAcesso, dataHoraLeitor))
                    {
                        OnlineControllerFace.GetInstance().manager.NotificarAcesso(GerarNotificacaoOnline(leitor, cartao, respostaAcesso, dataHora));
                    }
                }
                else
                {
                    // An enroll id of 0 carries no person, so it is only acknowledged.
                    ResponderSendLogGenerico(leitor, e.AcessoLeitor.logindex);
                }
            }
            else
            {
                // The acknowledgement is sent first. The record is collected for offline reporting
                // only when that send succeeded and the id is not 0.
                if (ResponderSendLogGenerico(leitor, e.AcessoLeitor.logindex) && cartao != 0)
                {
                    lista.Add(GerarNotificacaoOffLine(leitor, cartao, dataHora));
                }
            }
        }

        /// <summary>
        /// Same freshness split as ValidarAcesso, plus door state kept in leitor.acessoAtual. A
        /// granted ACCESS_VALID answer is stored. A PortaFechada event with id 0 clears it. A
        /// PortaViolada event is reported as the door opened when a grant is stored, and as forced
        /// open when none is.
        /// </summary>
        private void ValidarAcessoPorta(LeitorFacial leitor, int idReader, int logIndex, List<NotificarAcesso> lista, LogRecord acesso, DateTime dataHoraLeitor, DateTime dataHora)
        {
            if (Math.Abs(dataHora.Subtract(DateTime.UtcNow).TotalMilliseconds) < 3000)
            {
                if (acesso.enrollid != 0)
                {
                    // Records the card before asking, so acessoAtual shows the latest attempt even
                    // if it is denied.
                    leitor.acessoAtual.CartaoAcesso = acesso.enrollid;
                    var respostaAcesso = OnlineControllerFace.GetInstance().manager.SolicitarAcesso(idReader, acesso.enrollid).Result;
                    if (LiberarAcesso(leitor, respostaAcesso, dataHoraLeitor))
                    {
                        // Any answer other than ACCESS_VALID clears the stored grant, so a later
                        // violation event counts as forced entry.
                        leitor.acessoAtual.Resposta = respostaAcesso.accessType == "ACCESS_VALID" ? respostaAcesso : null;
                        OnlineControllerFace.GetInstance().manager.NotificarAcesso(GerarNotificacaoOnline(leitor, acesso.enrollid, respostaAcesso, dataHora));
                    }
                }
                else
                {
                    // Returns without acknowledging. The caller's empty-list acknowledgement
                    // covers the message's logindex. A close event with no stored grant falls
                    // through and is acknowledged below.
                    if (acesso.@event == (int)ConstanteFacial.Eventos.PortaFechada && leitor.acessoAtual.Resposta != null)
                    {
                        leitor.acessoAtual.Resposta = null;
                        return;
                    }
                    // PortaViolada does not clear the stored grant, so repeated events after one
                    // grant keep being reported as door opened until a close arrives.
                    if (acesso.@event == (int)ConstanteFacial.Eventos.PortaViolada)
                    {
                        if (leitor.acessoAtual.Resposta != null)
                        {
                            OnlineControllerFace.GetInstance().manager.NotificarPortaAberta(leitor.Id, dataHora, leitor.Gmt);
                        }
                        else
                        {
                            OnlineControllerFace.GetInstance().manager.NotificarPortaArrombada(leitor.Id, dataHora, leitor.Gmt);
                        }
                    }
                    // Every other id-0 event inside the window, including violation events, is
                    // acknowledged here.
                    ResponderSendLogGenerico(leitor, logIndex);
                }
            }
            else
            {
                // Stale records follow the same rule as ValidarAcesso: acknowledge first, and
                // collect only if that worked and the id is not 0.
                if (ResponderSendLogGenerico(leitor, logIndex) && acesso.enrollid != 0)
                {
                    lista.Add(GerarNotificacaoOffLine(leitor, acesso.enrollid, dataHora));
                }
            }
        }

        /// <summary>
        /// A Gmt of 0 means not set, and the device value is copied. If the device is absent or
        /// also 0, the reader stays at 0 and times are treated as UTC.
        /// </summary>
        private void VerificarGMTLeitor(LeitorFacial leitor)
        {
            if (leitor.Gmt == 0 && leitor.DispositivoIntegrado != null)
            {
                leitor.Gmt = leitor.DispositivoIntegrado.Gmt;
            }
        }

        /// <summary>
        /// Returns a one-item list because the manager's NotificarAcesso takes a list. A BOTH
        /// reader reports EXIT only when the answer has personCheckLevel and the reader's
        /// AreaLeaving equals the person's current location. Example: AreaLeaving 7 and location 7
        /// give EXIT; location 8, or personCheckLevel false, gives ENTRANCE.
        /// </summary>
        private List<NotificarAcesso> GerarNotificacaoOnline(LeitorFacial leitor, long cartao, RespostaAcesso resposta, DateTime dataAcesso)
        {
            List<NotificarAcesso> notificarAcessos = new List<NotificarAcesso>();
            NotificarAcesso notificarAcesso = new NotificarAcesso();
            var readerFacial = BuscarFacial(leitor);
            notificarAcesso.DeviceId = readerFacial.Id;
            // 'T' and 'Z' are literal text, and no conversion happens, so callers must pass a UTC
            // value.
            notificarAcesso.Date = dataAcesso.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
            notificarAcesso.TimezoneOffset = leitor.Gmt;
            notificarAcesso.Status = "ONLINE";
            notificarAcesso.AccessType = resposta.accessType;
            notificarAcesso.PersonId = resposta.personId;
            notificarAcesso.CardId = cartao;
            notificarAcesso.CreditRange = 0;
            if (readerFacial.ReaderDirection.Equals("BOTH"))
            {

                if (resposta.personCheckLevel)
                {
                    if (readerFacial.AreaLeaving == resposta.currentOwnerLocation)
                    {
                        notificarAcesso.AccessDirection = "EXIT";
                    }
                    else
                    {
                        notificarAcesso.AccessDirection = "ENTRANCE";
                    }
                }
                else
                {
                    notificarAcesso.AccessDirection = "ENTRANCE";
                }
            }
            else
            {
                // Readers with one fixed direction report that direction as is.
                notificarAcesso.AccessDirection = readerFacial.ReaderDirection;
            }
            notificarAcessos.Add(notificarAcesso);
            return notificarAcessos;
        }

        /// <summary>
        /// Builds a report with no server decision: AccessType is fixed at ACCESS_VALID, PersonId
        /// is 0, and only CardId names the person. If no facial reader is found, a default
        /// NotificarAcesso is still returned, and callers add it to their list.
        /// </summary>
        private NotificarAcesso GerarNotificacaoOffLine(LeitorFacial leitor, long cartao, DateTime dataAcesso)
        {
            NotificarAcesso notificarAcesso = new NotificarAcesso();
            var readerFacial = BuscarFacial(leitor);
            if (readerFacial != null)
            {
                notificarAcesso.DeviceId = readerFacial.Id;
                notificarAcesso.Date = dataAcesso.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
                notificarAcesso.TimezoneOffset = leitor.Gmt;
                notificarAcesso.Status = "OFFLINE";
                notificarAcesso.AccessType = "ACCESS_VALID";
                notificarAcesso.PersonId = 0;
                notificarAcesso.CardId = cartao;
                notificarAcesso.CreditRange = 0;
                // Offline records carry no location data, so a BOTH reader is always reported as
                // ENTRANCE.
                if (readerFacial.ReaderDirection.Equals("BOTH"))
                {
                    notificarAcesso.AccessDirection = "ENTRANCE";
                }
                else
                {
                    notificarAcesso.AccessDirection = readerFacial.ReaderDirection;
                }
            }

            return notificarAcesso;
        }

        /// <summary>
        /// Loads the integrated device only the first time (blocking on the manager) and caches it
        /// on the reader. Returns the first Reader whose BiometricManufacturer contains "FACIAL",
        /// with a case-sensitive match, or null. If the lookup yields null, the Find throws, null
        /// is returned and the next call tries the lookup again.
        /// </summary>
        public Reader BuscarFacial(LeitorFacial leitor)
        {
            try
            {
                if (leitor.DispositivoIntegrado == null)
                {
                    leitor.DispositivoIntegrado = OnlineControllerFace.GetInstance().manager.BuscarDispositivoSenior(leitor.Id).Result;
                }
                return leitor.DispositivoIntegrado.Reader.Find(a => a.BiometricManufacturer.Contains("FACIAL"));
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
                Utils.Erro(new Exception("Não foi possível consultar o leitor facial"), "");
                return null;
            }
        }

        /// <summary>
        /// Uses the same cached device. Returns the first reader whose technology contains
        /// RFID_CARD, SMART_CARD or BARCODE_CARD, or null on no match or error.
        /// </summary>
        public Reader BuscarLeitoraCracha(LeitorFacial leitor)
        {
            try
            {
                if (leitor.DispositivoIntegrado == null)
                {
                    leitor.DispositivoIntegrado = OnlineControllerFace.GetInstance().manager.BuscarDispositivoSenior(leitor.Id).Result;
                }
                return leitor.DispositivoIntegrado.Reader.Find(a => a.ReaderTechnology.Contains("RFID_CARD") || a.ReaderTechnology.Contains("SMART_CARD") || a.ReaderTechnology.Contains("BARCODE_CARD"));
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
                Utils.Erro(new Exception("Não foi possível consultar o leitor facial"), "");
                return null;
            }
        }

        /// <summary>
        /// Short-circuits to false when there is no connection or it is not Open. Otherwise it
        /// returns the result of acknowledging logIndex. Callers use false to skip offline
        /// reporting.
        /// </summary>
        private bool ResponderSendLogGenerico(LeitorFacial leitor, int logIndex)
        {
            return leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open && leitor.Cliente.ResponderAcessoOffLine(logIndex);
        }

        /// <summary>
        /// Builds the reply to a record being checked live. The message text configured for the
        /// access type is used both as the spoken text and the displayed text. cloudTime echoes the
        /// reader's own local time. Returns false when the connection is not open or when building
        /// or sending throws.
        /// </summary>
        private bool LiberarAcesso(LeitorFacial leitor, RespostaAcesso respostaAcesso, DateTime dataAcesso)
        {
            try
            {
                AccessMessage accessMessage = PreencherMensagemAcesso(leitor, respostaAcesso);
                ResponderAcessoLiberado cmd = new ResponderAcessoLiberado();
                // Only ACCESS_VALID opens (1). Any other type, including the "Sem resposta"
                // fallback, gives 0.
                cmd.access = accessMessage.AccessType.Equals("ACCESS_VALID") ? 1 : 0;
                cmd.voice = accessMessage.Message;
                cmd.result = true;
                cmd.ret = "sendlog";
                cmd.message = accessMessage.Message;
                cmd.fontSize = 12;
                cmd.cloudTime = dataAcesso.ToString("yyyy-MM-dd HH:mm:ss");
                cmd.count = 1;
                if (leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open)
                {
                    return leitor.Cliente.ResponderAcessoOnline(cmd);
                }

            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }

            return false;
        }

        /// <summary>
        /// Finds the device's configured message by exact, case-sensitive AccessType. An unmatched
        /// type gets a fixed "Sem Resposta" text. DispositivoIntegrado must be loaded, or this
        /// throws into LiberarAcesso's catch.
        /// </summary>
        private static AccessMessage PreencherMensagemAcesso(LeitorFacial leitor, RespostaAcesso respostaAcesso)
        {
            AccessMessage accessMessage = leitor.DispositivoIntegrado.AccessMessage.Find(a => a.AccessType.Equals(respostaAcesso.accessType));
            if (accessMessage == null)
            {
                accessMessage = new AccessMessage();
                accessMessage.AccessType = "Sem resposta";
                accessMessage.Message = "Sem Resposta";
            }

            return accessMessage;
        }

        /// <summary>
        /// A reply to a user or photo request only moves the reader's queue forward. Replies from
        /// unknown IPs are ignored.
        /// </summary>
        private void OnReceberUsuarioFoto(object sender, NotificarReceberUsuarioFoto e)
        {

            string enderecoIP = e.Conexao.Context.UserEndPoint.Address.ToString();
            LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
            if (leitor == null)
            {
                return;
            }

            ExecutarComando(leitor);
        }

        /// <summary>
        /// Builds a Usuario from a reader's user dump. The card goes through
        /// Utils.ConvertWg10toWg26, and possuiCartao is true for a non-empty result. An empty name
        /// becomes "Pessoa {id} Importada Facial". The photo is decoded only when faceflag &gt; 0
        /// and record is present. Bad base64 throws FormatException; this is logged and the partly
        /// filled user is returned.
        /// </summary>
        private Usuario ConverterUsuario(RetornoFoto receberFoto)
        {
            Usuario usuario = new Usuario();
            try
            {
                usuario.cartao = Utils.ConvertWg10toWg26(receberFoto.card.ToString());
                usuario.possuiCartao = usuario.cartao != null && usuario.cartao.Length > 0;
                usuario.id = receberFoto.enrollid;
                usuario.admin = receberFoto.admin > 0;
                usuario.possuiFoto = receberFoto.faceflag > 0;
                usuario.nome = receberFoto.name;
                if (string.IsNullOrEmpty(usuario.nome))
                    usuario.nome = "Pessoa " + usuario.id + " Importada Facial";
                if (usuario.possuiFoto && receberFoto.record != null)
                {
                    usuario.foto = Convert.FromBase64String(receberFoto.record);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
            return usuario;
        }

        /// <summary>
        /// After a clear-all reply, a queue head whose command text contains "cleanuser" (any case)
        /// has its pending record deleted and is removed. The enviado flag is not checked. The next
        /// command is then tried either way.
        /// </summary>
        private void OnExcluirTodos(object sender, NotificarExcluirTodos e)
        {
            try
            {
                string enderecoIP = e.Conexao.Context.UserEndPoint.Address.ToString();
                LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
                if (leitor == null)
                {
                    return;
                }

                if (leitor.lstComandosCadastro.Count > 0)
                {
                    if (leitor.lstComandosCadastro[0].getCmd().ToLower().Contains("cleanuser"))
                    {
                        OnlineControllerFace.GetInstance().Sistema.ExcluirComandoCadastro(leitor.Id, leitor.lstComandosCadastro[0].idComandoPendente);
                        leitor.lstComandosCadastro.RemoveAt(0);
                    }
                }
                ExecutarComando(leitor);
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        /// <summary>
        /// Finds the reader by the serial in the message, not by IP. The serial is only set in
        /// OnLeitorConectado, so replies before registration match nothing.
        /// </summary>
        private void OnUsuarioRecebidoLeitor(object sender, NotificarReceberUsuarioLeitor e)
        {
            LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.NumeroSerial.Equals(e.retornoUsuario.sn, StringComparison.CurrentCultureIgnoreCase));
            if (leitor == null)
            {
                return;
            }
            ExecutarComando(leitor);
        }

        private void OnTratalistaRetorno(object sender, NotificaListaRetorno e)
        {
        }

        /// <summary>
        /// Treats the reader as full when either users or faces reach their size. Example: usersize
        /// 3000 and useduser 3000 means full. When full, every EnviarUsuario is dropped from the
        /// in-memory queue but its store record is kept, so a later refill rebuilds it. Otherwise
        /// the reader's pending ComandoAEnviar is sent.
        /// </summary>
        private void OnReceberCapacidadeLeitor(object sender, NotificaReceberCapacidadeLeitor e)
        {
            string enderecoIP = e.Conexao.Context.UserEndPoint.Address.ToString();
            LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
            if (leitor == null)
            {
                return;
            }

            if (e.Capacidade.useduser >= e.Capacidade.usersize || e.Capacidade.usedface >= e.Capacidade.facesize)
            {
                string msg = "O Leitor Facial " + e.Conexao.equipamento + " atingiu a capacidade máxima de " + e.Capacidade.usersize + " usuários cadastrados.";
                Utils.Erro(msg, "");
                if (leitor.lstComandosCadastro.Count > 0)
                {
                    leitor.lstComandosCadastro.RemoveAll(a => a is EnviarUsuario);
                }
            }
            else
            {
                leitor.Cliente.enviarComando(leitor.ComandoAEnviar);
            }
        }

        /// <summary>
        /// Sets the one flag that matches backupnum. Flags are only ever set to true, so calling it
        /// for several entries of one user adds them up. Other values leave the user unchanged.
        /// </summary>
        private static void VerificarBackupNum(DadoListaUsuario item, Usuario usuario)
        {
            if (item.backupnum == (int)Enums.BackupNum.Foto)
            {
                usuario.possuiFoto = true;
            }

            if (item.backupnum == (int)Enums.BackupNum.Cartao)
            {
                usuario.possuiCartao = true;
            }

            if (item.backupnum == (int)Enums.BackupNum.Senha)
            {
                usuario.possuiSenha = true;
            }
        }

        /// <summary>
        /// A delete confirmation removes the queue head only if it is a sent ExcluirUsuario for the
        /// same enrollid. ExecutarComando runs either way, but it sends nothing while the head is
        /// still marked sent.
        /// </summary>
        private void OnNotificarExcluirFuncionario(object sender, NotificarExcluirUsuario e)
        {
            try
            {
                string enderecoIP = e.Conexao.Context.UserEndPoint.Address.ToString();
                LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
                if (leitor == null)
                {
                    return;
                }

                RemoverComandoExcluirEnviado(leitor, e.Usuario.enrollid);
                ExecutarComando(leitor);
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        /// <summary>
        /// Registration of a connecting reader. It binds the connection and capacity data, answers
        /// "reg", sets the clock, records serial and status, fills the queue if empty and starts
        /// it, then reports status and loads configuration. async void: errors after the await only
        /// reach this catch. An unknown IP is logged and the connection is left unbound.
        /// </summary>
        private async void OnLeitorConectado(object sender, NotificarLeitorConectado e)
        {
            try
            {
                string enderecoIP = e.Conexao.Context.UserEndPoint.Address.ToString();
                LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));

                if (leitor != null)
                {
                    leitor.Cliente = e.Conexao;
                    leitor.QtdUsuarios = e.Dados.devinfo.useduser;
                    leitor.QtdFaces = e.Dados.devinfo.usedface;
                    leitor.MaximoFaces = e.Dados.devinfo.facesize;
                    leitor.MaximoUsuarios = e.Dados.devinfo.usersize;
                    leitor.Firmware = e.Dados.devinfo.firmware;
                    // Registration is acknowledged before any other command goes out on this
                    // connection.
                    leitor.Cliente.ResponderComandoReg("reg");
                    // On a first connection DispositivoIntegrado may still be null (BuscarFacial
                    // runs later), and the clock is then set from server local time.
                    EnviarDataHoraEquipamento(leitor);
                    // Stored here because OnUsuarioRecebidoLeitor matches readers by serial.
                    leitor.NumeroSerial = e.Dados.sn;
                    leitor.Status = true;
                    await Task.Delay(10);
                    // The queue is refilled from the store only when empty, so a reconnect does
                    // not queue the same pending records twice.
                    if (!leitor.lstComandosCadastro.Any())
                    {
                        leitor.lstComandosCadastro.AddRange(await GerarComandosCadastro(new DriverFaceBrimenoSqlite().ListarComandosCadastros(leitor.Id)));
                    }

                    ExecutarComando(leitor);
                    OnlineControllerFace.GetInstance().manager.NotifyStatusDevice(leitor.Id, true, false, false);
                    leitor.OnlineData = DateTime.Now;
                    // Called for its side effect: it caches DispositivoIntegrado, which the next
                    // two calls read. The returned reader is discarded.
                    BuscarFacial(leitor);
                    OnlineControllerFace.GetInstance().ConfigurarEquipamento(leitor);
                    OnlineControllerFace.GetInstance().GerarComandoAdmin(leitor, leitor.DispositivoIntegrado);
                }
                else
                {
                    Utils.Erro("Leitor facial " + e.Dados.sn + " e IP:" + enderecoIP + " ainda não cadastrado no sistema ou cadastrado incorretamente. Por favor, avaliar os dados.", "");
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        /// <summary>
        /// With a non-zero device Gmt, the clock sent is UTC plus Gmt minutes. Example: Gmt -180 at
        /// 15:00 UTC sends 12:00. Otherwise the server's local time is sent.
        /// </summary>
        private static void EnviarDataHoraEquipamento(LeitorFacial leitor)
        {
            DateTime cloudTime = DateTime.Now;
            DateTime dataAgora = DateTime.Now.ToUniversalTime();
            if (leitor.DispositivoIntegrado != null && leitor.DispositivoIntegrado.Gmt != 0)
            {
                cloudTime = dataAgora.AddMinutes(leitor.DispositivoIntegrado.Gmt);
            }

            leitor.Cliente.EnviarComandoAtualizarData(cloudTime);
        }

        /// <summary>
        /// Removes the head when it is an EnviarUsuario for the same enrollid. The pending record
        /// is deleted only when the list is the reader's own queue (same reference). Returns true
        /// only if commands remain after removal; a non-matching head also returns false.
        /// </summary>
        private bool ProcessarListaComandosInclusao(List<Comandos> listaComandos, LeitorFacial leitor, RetornoUsuarioCartao usuario)
        {
            var comando = listaComandos.FirstOrDefault() as EnviarUsuario;
            if (comando != null && comando.enrollid == usuario.enrollid)
            {
                listaComandos.RemoveAt(0);
                if (listaComandos == leitor.lstComandosCadastro)
                {
                    OnlineControllerFace.GetInstance().Sistema.ExcluirComandoCadastro(leitor.Id, comando.idComandoPendente);
                }
                return listaComandos.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Sends the head only if it is not yet marked. The mark is set before sending, so a second
        /// call while the reply is pending sends nothing. The mark stays even if the send throws.
        /// </summary>
        private bool enviarComando(List<Comandos> listaComandos, LeitorFacial leitor)
        {
            if (listaComandos.Any() && !listaComandos[0].enviado)
            {
                listaComandos[0].enviado = true;
                leitor.Cliente.enviarComando(listaComandos[0]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A transport error marks the reader offline, reports that status, closes the connection
        /// if there is one, and logs it. The queue is kept for the next registration.
        /// </summary>
        private void ServiceEventos_OnNotificarErro(object sender, NotificarErro e)
        {
            try
            {
                var enderecoIP = e.Conexao.Ip;
                LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));
                if (leitor != null)
                {
                    leitor.Status = false;
                    OnlineControllerFace.GetInstance().manager.NotifyStatusDevice(leitor.Id, false, false, false);
                    if (leitor.Cliente != null)
                        leitor.Cliente.FecharConexaoLeitor();
                    Utils.Logs("Notificacar erro ", leitor.NumeroSerial);
                }
                else
                {
                    Utils.Erro("Leitor Facial " + e.Conexao.equipamento + " não cadastrado no sistema.", "");
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex.Message, "");
            }
        }

        /// <summary>
        /// Only clears the wait flag. The queue is not touched.
        /// </summary>
        private void OnRetornoUsuario(object sender, NotificarRetornoUsuario e)
        {
            if (aguardandoUsuario)
            {
                aguardandoUsuario = false;
            }
        }

        private void OnRetornoNovoUsuario(object sender, NotificarRetornoNovoUsuario e)
        {
        }

        /// <summary>
        /// Handles the reply to an EnviarUsuario, one reply at a time under locker. A
        /// duplicate-face reply deletes the other user on the reader before this one is sent again.
        /// Any other failure is logged with a reason, and the command is removed anyway, so a
        /// rejected photo is not retried. Success removes the command and sends the next.
        /// </summary>
        private void OnCadastroUsuario(object sender, NotificarCadastroUsuario e)
        {
            try
            {
                lock (locker)
                {
                    string enderecoIP = e.Conexao.Context.UserEndPoint.Address.ToString();
                    LeitorFacial leitor = OnlineControllerFace.GetInstance().Leitores.Find(a => a.Ip.Equals(enderecoIP, StringComparison.CurrentCultureIgnoreCase));

                    if (leitor == null)
                    {
                        Utils.Erro($"O leitor facial {e.Conexao.equipamento} não está cadastrado no sistema, por favor, verifique se o cadastro está correto. ", "");
                        return;
                    }

                    // Matches a rejected photo whose message contains "face is double" in any
                    // case.
                    if (e.Usuario.backupnum == (int)Enums.BackupNum.Foto && !e.Usuario.result && e.Usuario.msg.ToLower().Contains("face is double"))
                    {
                        // With the connection closed nothing changes, and the head stays marked
                        // sent until the queue is rebuilt.
                        if (leitor.Cliente.State != WebSocketSharp.WebSocketState.Open)
                        {
                            return;
                        }

                        // Unmarks the current head, the rejected EnviarUsuario, before the delete
                        // is put in front of it. After the delete leaves the queue, the same user
                        // is sent again.
                        DesmarcarEnviado(leitor);

                        ExcluirUsuario cmd = ExcluirFaceExistente(e);

                        // The delete becomes the queue head and is sent right away, outside
                        // enviarComando.
                        leitor.lstComandosCadastro.Insert(0, cmd);

                        leitor.Cliente.enviarComando(cmd);
                        Utils.Erro($"Dados incorretos no sistema: Usuário de identificador facial {e.Usuario.enrollid} com foto duplicada no leitor, o usuário de identificador facial {cmd.enrollid} será removido do leitor. ", "");
                        AtivarParaReenviar(leitor, e.Usuario.enrollid);
                        return;
                    }
                    // The reason is logged, and the command is still removed just below.
                    if (!e.Usuario.result)
                    {
                        TratarErroFoto(e);
                    }
                    RemoverComandoUsuarioEnviado(leitor, e.Usuario.enrollid);
                    ExecutarComando(leitor);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        /// <summary>
        /// Unmarks the head only. There is no check on its type or user.
        /// </summary>
        private static void DesmarcarEnviado(LeitorFacial leitor)
        {
            if (leitor.lstComandosCadastro.Count > 0 && leitor.lstComandosCadastro[0].enviado)
            {
                leitor.lstComandosCadastro[0].enviado = false;
            }
        }

        /// <summary>
        /// Checks the reply against known texts, case-sensitive, with the first match winning, and
        /// logs a message with the matching action. Unknown texts are logged with the reader's raw
        /// message.
        /// </summary>
        private void TratarErroFoto(NotificarCadastroUsuario e)
        {
            if (e.Usuario.msg.Contains("picture quality too low"))
            {
                Utils.Erro($"A foto enviada para a pessoa de identificador facial {e.Usuario.enrollid} não foi aceita. Motivo: Foto de qualidade muito ruim. Ação: Trocar a foto deste usuário.", "");
                return;
            }
            if (e.Usuario.msg.Contains("face too small"))
            {
                Utils.Erro($"A foto enviada para a pessoa de identificador facial {e.Usuario.enrollid} não foi aceita. Motivo: Foto é muito pequena (menos de 20 KB). Ação: Trocar a foto deste usuário.", "");
                return;
            }
            if (e.Usuario.msg.Contains("face too big"))
            {
                Utils.Erro($"A foto enviada para a pessoa de identificador facial {e.Usuario.enrollid} não foi aceita. Motivo: Foto é muito grande. Ação: Trocar a foto deste usuário.", "");
                return;
            }
            if (e.Usuario.msg.Contains("no face in picture"))
            {
                Utils.Erro($"A foto enviada para a pessoa de identificador facial: {e.Usuario.enrollid} não foi aceita. Motivo: Foto não atende a especificação deste leitor facial. Ação: Trocar a foto deste usuário.", "");
                return;
            }

            Utils.Erro($"A foto enviada para a pessoa de identificador facial {e.Usuario.enrollid} não foi aceita no leitor, motivo: {e.Usuario.msg} ", "");
        }

        /// <summary>
        /// Reads the other user's id from the second comma-separated field with "id=" removed.
        /// Example: "x,id=42" gives 42. Fewer than two fields throws IndexOutOfRangeException, and
        /// a non-number throws FormatException. Both land in OnCadastroUsuario's catch after the
        /// head was already unmarked.
        /// </summary>
        private ExcluirUsuario ExcluirFaceExistente(NotificarCadastroUsuario e)
        {
            var splitReturn = e.Usuario.msg.Split(',');
            var usuario = Convert.ToInt64(splitReturn[1].Replace("id=", ""));
            ExcluirUsuario cmd = new ExcluirUsuario();
            cmd.enrollid = usuario;
            cmd = cmd.MontarComando<ExcluirUsuario>(usuario);
            return cmd;
        }

        /// <summary>
        /// Drives a reader's queue. async void, so callers continue at once. With commands queued,
        /// nulls are dropped and the head is sent only if unmarked and the connection is Open. A
        /// marked head means a reply is pending, so nothing happens. An empty queue is refilled
        /// from the store, and EnviarComandosGerados either sends or moves on to a waiting
        /// pendency.
        /// </summary>
        public async void ExecutarComando(LeitorFacial leitor)
        {
            try
            {
                if (leitor.lstComandosCadastro.Any())
                {
                    // Drops null entries so the head checks below don't read a null command.
                    removerNulos(leitor.lstComandosCadastro);
                    if (leitor.lstComandosCadastro.Any() && !leitor.lstComandosCadastro[0].enviado && leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open)
                    {
                        if (!enviarComando(leitor.lstComandosCadastro, leitor))
                        {
                            leitor.lstComandosCadastro.AddRange(await GerarComandosCadastro(new DriverFaceBrimenoSqlite().ListarComandosCadastros(leitor.Id)));
                            EnviarComandosGerados(leitor);
                            return;
                        }
                    }
                }
                else
                {
                    // Store records that are still pending become commands again.
                    leitor.lstComandosCadastro.AddRange(await GerarComandosCadastro(new DriverFaceBrimenoSqlite().ListarComandosCadastros(leitor.Id)));
                    EnviarComandosGerados(leitor);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        /// <summary>
        /// When the refill produced commands, ExecutarComando runs again to send the head.
        /// Otherwise it uses up one waiting pendency with a "TUDO" request. Example:
        /// AguardandoPendencia 2 and an empty queue give one request and a count of 1.
        /// </summary>
        private void EnviarComandosGerados(LeitorFacial leitor)
        {
            try
            {
                if (leitor.lstComandosCadastro.Any())
                {
                    ExecutarComando(leitor);
                }
                else if (leitor.AguardandoPendencia > 0)
                {
                    OnlineControllerFace.GetInstance().manager.ProcessarPendencia(leitor.Id, "TUDO");
                    leitor.AguardandoPendencia--;
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
            }
        }

        private void removerNulos(List<Comandos> lstComandosCadastro)
        {
            // Locks the list instance itself while removing.
            lock (lstComandosCadastro)
            {
                lstComandosCadastro.RemoveAll(a => a == null);
            }
        }

        /// <summary>
        /// Removes the head only when it was sent, is an EnviarUsuario and has the same enrollid.
        /// Its pending record is deleted from the store first. A reply for another user leaves the
        /// queue unchanged.
        /// </summary>
        public void RemoverComandoUsuarioEnviado(LeitorFacial leitor, long enrollid)
        {
            if (leitor.lstComandosCadastro.Count > 0 &&
                leitor.lstComandosCadastro[0].enviado &&
                leitor.lstComandosCadastro[0] is EnviarUsuario comando &&
                comando.enrollid == enrollid)
            {
                OnlineControllerFace.GetInstance().Sistema.ExcluirComandoCadastro(leitor.Id, leitor.lstComandosCadastro[0].idComandoPendente);
                leitor.lstComandosCadastro.RemoveAt(0);
            }
        }

        /// <summary>
        /// Same rule as RemoverComandoUsuarioEnviado, for a sent ExcluirUsuario head.
        /// </summary>
        public void RemoverComandoExcluirEnviado(LeitorFacial leitor, long enrollid)
        {
            if (leitor.lstComandosCadastro.Count > 0 &&
                leitor.lstComandosCadastro[0].enviado &&
                leitor.lstComandosCadastro[0] is ExcluirUsuario comando &&
                comando.enrollid == enrollid)
            {
                OnlineControllerFace.GetInstance().Sistema.ExcluirComandoCadastro(leitor.Id, leitor.lstComandosCadastro[0].idComandoPendente);
                leitor.lstComandosCadastro.RemoveAt(0);
            }
        }

        /// <summary>
        /// Clears the sent mark on a matching EnviarUsuario head, so the next ExecutarComando sends
        /// it again.
        /// </summary>
        public void AtivarParaReenviar(LeitorFacial leitor, long enrollid)
        {
            if (leitor.lstComandosCadastro.Count > 0 &&
                leitor.lstComandosCadastro[0].enviado &&
                leitor.lstComandosCadastro[0] is EnviarUsuario comando &&
                comando.enrollid == enrollid)
            {

                leitor.lstComandosCadastro[0].enviado = false;
            }
        }

        /// <summary>
        /// Sends an AbrirPorta built with 1 directly, outside the queue. Returns the connection's
        /// send result, or false after logging any exception, including a missing connection.
        /// </summary>
        public bool LiberarAcesso(LeitorFacial leitor)
        {
            try
            {
                AbrirPorta cmd = new AbrirPorta();
                cmd = cmd.MontarComando<AbrirPorta>(1);
                return leitor.Cliente.enviarComando(cmd);
            }
            catch (Exception ex)
            {
                Utils.Erro("Não foi possível enviar o comando data hora " + ex.Message, "");
                return false;
            }
        }
        #endregion
    }
}
