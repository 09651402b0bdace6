/*
 * Runs a facial-reader driver as one shared controller. Startup checks the registry, the local
 * database and the server machine, then loads readers and starts the manager. It waits until the
 * device list has arrived before opening the reader port, then runs a monitoring loop that ends in
 * a process exit with code 1. Handlers on manager.createEvent turn platform requests (pendencies)
 * into reader commands and local database writes, and most of them finalize the pendency as
 * succeeded or failed. The in-memory Leitores list, comunicacaoLeitor and manager are shared by
 * the loop, the handlers and a per-reader emergency timer.
 */
using WebSocketSharp;
using DriverFaceService.DA;
using DriverFaceService.Servico.BI.Dominio;
using DriverFaceService.Servico.BI.Entidade;

namespace DriverFaceService.Servico.Online
{
    /// <summary>
    /// Event handlers and helpers reach shared state through GetInstance(), so the instance driven
    /// by IniciarMaquina should be the one GetInstance returns.
    /// </summary>
    public class OnlineControllerFace
    {
        /// <summary>
        /// Shared instance created lazily by GetInstance; IniciarMaquina reads the project from
        /// maquina.registro, so GetInstance must have been called before IniciarMaquina runs.
        /// </summary>
        static OnlineControllerFace maquina;
        /// <summary>
        /// Set by the startup retry loop from the result of opening the reader port; the monitoring
        /// loop in MaquinaOnline only keeps running while it stays true.
        /// </summary>
        private bool portaAberta;
        /// <summary>
        /// Set true by MaquinaOnline after the initial delay; clearing it through Ativa or a failed
        /// offline notification ends the monitoring loop, and its value when the loop ends decides
        /// whether the process exits.
        /// </summary>
        private bool maquinaAtiva;
        /// <summary>
        /// Refreshed from ConexaoDao on every monitoring pass; a false value ends the loop.
        /// </summary>
        private bool conexaoAtiva;
        /// <summary>
        /// Set only in the finally block of RegistraLeitores, so it becomes true after the first
        /// device list is handled, even if that handling threw; the startup loop does not try to
        /// open the port before then.
        /// </summary>
        private bool recebeuEquipamentos = false;

        /// <summary>
        /// The field initializer for registro runs first and is then replaced by the registry read
        /// here; CarregarRegistro reads it again during startup.
        /// </summary>
        public OnlineControllerFace()
        {
            registro = RegistroDriverFace.AcessaRegistro.VerificaRegistro("Brimeno");
        }

        /// <summary>
        /// Owns the reader port and builds and sends the queued registration commands for each
        /// reader.
        /// </summary>
        public ComunicacaoLeitor comunicacaoLeitor { get; set; } = new ComunicacaoLeitor();
        /// <summary>
        /// In-memory readers with their live connections. CarregarLeitores, AtualizarLeitores,
        /// InformarFinalizado and the online-notification handler write or copy it under _lock;
        /// VerificarStatusLeitores locks the list object itself; the other handlers read it without
        /// a lock.
        /// </summary>
        public List<LeitorFacial> Leitores { get; set; } = new();
        /// <summary>
        /// Local database access, assigned only by CarregarInformacoesBanco, so it stays null until
        /// ValidacoesIniciais has succeeded.
        /// </summary>
        public DriverFaceService.DA.ISistema Sistema;
        List<DriverFaceBrimeno.Entity.PersonRonda> PersonsRonda = new();
        bool limparBanco = true;
        RegistroDriverFace.RegistroConf registro = new();

        public List<string> FotosErro = new();
        /// <summary>
        /// Replaced by Manager.GetInstance() in IniciarMaquina before the events are subscribed, so
        /// handlers are attached to the shared manager and not to this initial object.
        /// </summary>
        public DriverFaceBrimeno.Controller.Manager manager = new();
        /// <summary>
        /// Static, so every instance of the controller shares the same lock.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Read only by processoBloqueado.
        /// </summary>
        private List<string> syncBloqueada = new();

        /// <summary>
        /// CarregarRegistro writes the registry read through this property, which replaces the
        /// field used by the rest of startup.
        /// </summary>
        public RegistroDriverFace.RegistroConf Regedit { get => registro; set => registro = value; }
        /// <summary>
        /// Setting this false ends the monitoring loop without the forced exit, because the finally
        /// block only exits when maquinaAtiva is still true.
        /// </summary>
        public bool Ativa { get => maquinaAtiva; set => maquinaAtiva = value; }

        /// <summary>
        /// Creates the instance on the first call, which also reads the registry, and returns that
        /// same object afterwards.
        /// </summary>
        public static OnlineControllerFace GetInstance()
        {
            //INSTANCIA SINGLETON
            if (maquina == null)
            {
                maquina = new OnlineControllerFace();
            }
            return maquina;
        }

        /// <summary>
        /// Startup sequence: validate registry and database, confirm this is the server machine,
        /// load readers, start the manager, subscribe events, wait for the device list, open the
        /// port, then await the monitoring loop. Any exception logs and exits with code 1.
        /// </summary>
        public async Task IniciarMaquina()
        {
            try
            {
                // ValidacoesIniciais runs first because it replaces registro and creates Sistema
                // and the connection; if it returns false the server check is skipped.
                if (ValidacoesIniciais() && VerificaMaquinaServidor(registro.UrlDBSenior))
                {
                    // Readers are loaded before the manager starts so handlers triggered by the
                    // first messages find them in Leitores.
                    CarregarLeitores();
                    new CarregaInformacoes().CarregaConfiguracoesGerais(registro);
                    // Iniciar API no Driver que servirá para encaminhamento de todas as ações necessárias
                    manager = DriverFaceBrimeno.Controller.Manager.GetInstance();
                    // The manager is started with the project stored in the registry.
                    manager.Main(maquina.registro.Projeto);

                    // Subscribed after Main; the device-list handler is what sets
                    // recebeuEquipamentos and lets the loop below open the port.
                    IniciaEventosDriver();

                    // Start of the wait; once the elapsed seconds exceed SEGUNDOS_MAXIMO_ESPERA
                    // without a device list, the process exits.
                    DateTime data = DateTime.Now;

                    do
                    {
                        // Port opening is attempted only after the device list has been handled;
                        // each failed attempt logs and waits 15 seconds before the next.
                        if (recebeuEquipamentos)
                        {
                            portaAberta = await AbrirPortaComunicacao(ConfiguracoesGerais.PortaLeitorFacial);
                            if (!portaAberta)
                            {
                                Utils.Erro($"Porta {ConfiguracoesGerais.PortaLeitorFacial} em uso ou indisponível. Tentando novamente em 15 segundos.");
                                await Task.Delay(15000);
                            }
                        } else if ((DateTime.Now - data).TotalSeconds % 20 == 0)
                        {
                            Utils.Erro("Os dispositivos ainda não foram carregados.");
                        } else if ((DateTime.Now - data).TotalSeconds > Provedor.Constantes.SEGUNDOS_MAXIMO_ESPERA)
                        {
                            Utils.Erro("O Driver será reiniciado, pois os dispositivos não foram carregados.");
                            Environment.Exit(1); // reiniciando o programa
                        }
                    } while (portaAberta == false);


                    // Returns only when the monitoring loop ends; in most of those cases the
                    // finally block there has already exited the process.
                    await MaquinaOnline();
                }
                else
                {
                    Utils.Erro("Comunicação não iniciada");
                }
            }
            catch (Exception e)
            {
                // Failures anywhere in startup, including a database SqlException rethrown by
                // CarregarInformacoesBanco, end here.
                Utils.Erro($"Comunicação não iniciada\n\n{e}");
                maquinaAtiva = false;
                // Finalizar o programa 
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Swaps the whole list contents under _lock so other writers never see a half-filled list.
        /// </summary>
        private void CarregarLeitores()
        {
            lock (_lock)
            {
                Leitores.Clear();
                Leitores.AddRange(CarregaLeitores());
            }
        }

        /// <summary>
        /// Compares the given server name with the one loaded through CarregaInfo using exact,
        /// case-sensitive string equality; on a mismatch both names are logged and startup stops.
        /// </summary>
        private bool VerificaMaquinaServidor(string nomeServidor)
        {
            new CarregaInformacoes().CarregaConfiguracoesGerais(registro);
            string nomeMaquina = new CarregaInfo().CarregaNomeMaquinaServidor(registro).UrlDBSenior;
            if (nomeServidor == nomeMaquina)
            {
                return true;
            }

            Utils.Erro("Essa não é a máquina cadastrada como Servidor, a máquina cadastrada como servidor é "
                + nomeMaquina + " e a maquina que está sendo usada é " + nomeServidor);
            return false;
        }

        /// <summary>
        /// Monitoring loop polled every 250 ms. About once a minute it refreshes the reader list
        /// from the database and, when a driver is connected, sends the driver status and
        /// re-announces long-connected readers. It also exits the process when the platform
        /// websocket is no longer open.
        /// </summary>
        private async Task MaquinaOnline()
        {
            // Starts at DateTime.MinValue, so the first pass is far more than 60 seconds away and
            // refreshes the readers at once.
            DateTime atualizarLeitores = new DateTime();

            try
            {
                // The connection must be active before the loop starts, otherwise the loop body
                // never runs and the finally block decides about exiting.
                conexaoAtiva = ConexaoDao.GetInstance().ConexaoAtiva();

                // Initial wait from the registry, in milliseconds, before the controller is marked
                // active.
                await Task.Delay(registro.TempoComunicacaoInicial);
                maquinaAtiva = true;
                // Any of the three flags turning false ends the loop; only maquinaAtiva can be
                // turned off from outside, through Ativa.
                while (maquinaAtiva && portaAberta && conexaoAtiva)
                {
                    conexaoAtiva = ConexaoDao.GetInstance().ConexaoAtiva();
                    // Math.Abs is needed because subtracting now from a past time gives a negative
                    // span; with the last refresh at 12:00:00 and now 12:01:01 the value is 61, so
                    // the refresh runs.
                    if (Math.Abs(atualizarLeitores.Subtract(DateTime.Now).TotalSeconds) > 60)
                    {
                        AtualizarLeitores();
                        // Status and stale-reader checks need a connected driver; the reader list
                        // refresh does not.
                        if (manager.DriverConectado != null)
                        {
                            manager.EnviarDriverStatus(manager.DriverConectado);
                            VerificarStatusLeitores();
                        }

                        atualizarLeitores = DateTime.Now;
                    }

                    await Task.Delay(250);

                    // This check uses the System.Net.WebSockets state of the platform client,
                    // while reader connections elsewhere use WebSocketSharp states.
                    if (Ativa == true && manager.wsSenior != null && manager.wsSenior.clientWebSocket.State != System.Net.WebSockets.WebSocketState.Open)
                    {
                        Utils.Erro(@"O Websocket de comunicação com a Senior 
                                     parou de comunicar, o Driver será reiniciado 
                                     para tentar uma nova conexão");
                        Environment.Exit(1); // reiniciando o programa
                    }
                }

            }
            catch (Exception e)
            {
                Utils.Erro(e);
            }
            finally
            {
                // The finally block always runs. Readers are reported offline when connections
                // were being accepted, and the process exits only when maquinaAtiva was still true
                // as the loop ended, that is, for a reason other than a deliberate stop.
                bool reiniciar = maquinaAtiva;
                // reiniciar is captured before InformarFinalizado, which can set maquinaAtiva to
                // false on a failed notification, so such a failure does not cancel the exit.
                if (comunicacaoLeitor.AceitaConexao)
                {
                    InformarFinalizado();
                }

                if (reiniciar)
                {
                    // The port is closed before exiting with code 1 so it is free for the next
                    // start.
                    FecharPortaComunicacao();
                    Utils.Erro("***********O SERVIÇO DO DRIVER FACIAL SENIOR X FOI FINALIZADO DEVIDO ALGUM PROBLEMA DE BANCO DE DADOS OU CONFIGURAÇÃO");
                    Environment.Exit(1); // reiniciando o programa
                }
            }
        }

        /// <summary>
        /// Re-announces as online each reader whose socket is open and whose OnlineData is more
        /// than 180 minutes from now, then resets OnlineData. For example, OnlineData 09:00 and a
        /// check at 12:01 give 181 minutes, so the reader is notified and the next announcement
        /// waits another 180 minutes.
        /// </summary>
        private void VerificarStatusLeitores()
        {
            try
            {
                // This lock is on the list object itself, not on _lock.
                lock (Leitores)
                {
                    foreach (var leitor in Leitores)
                    {
                        if (Math.Abs(leitor.OnlineData.Subtract(DateTime.Now).TotalMinutes) > 180 &&
                            leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open)
                        {
                            GetInstance().manager.NotifyStatusDevice(leitor.Id, true, false, false);
                            leitor.OnlineData = DateTime.Now;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.Erro(e);
            }
        }

        /// <summary>
        /// Each reader is reported offline separately. A failure on one reader logs the error and
        /// sets maquinaAtiva to false, and the remaining readers are still notified.
        /// </summary>
        private void InformarFinalizado()
        {
            // Count is read on every pass, and _lock is taken per reader rather than around the
            // whole loop.
            for (int i = 0; i < Leitores.Count; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        OnlineControllerFace.GetInstance().manager.NotifyStatusDevice(Leitores[i].Id, false, false, false);
                        Utils.Logs("Comunicação finalizada", Leitores[i].NumeroSerial);
                    }
                }
                catch (Exception e)
                {

                    Utils.Erro(e);
                    maquinaAtiva = false;
                }
            }
        }

        private void AtualizarLeitores()
        {
            List<LeitorFacial> leitoresFaciais = new List<LeitorFacial>(CarregaLeitores());

            // Except returns distinct elements by the comparer, so readers sharing one IP are
            // handled once.
            List<LeitorFacial> removerLeitores = Leitores.Except(leitoresFaciais, new leitoresComparer()).ToList();

            foreach (var leitor in removerLeitores)
            {
                lock (_lock)
                {
                    Leitores.Remove(leitor);
                }

                // Only an open socket is closed; a socket in any other state keeps its Cliente
                // reference on the removed reader.
                if (leitor.Cliente != null && leitor.Cliente.State == WebSocketState.Open)
                {
                    leitor.Cliente.FecharConexaoLeitor();
                    leitor.Cliente = null;
                }

            }

            // Computed after the removals, against the list as it now stands.
            List<LeitorFacial> adicionarLeitores = leitoresFaciais.Except(Leitores, new leitoresComparer()).ToList();

            foreach (var leitor in adicionarLeitores)
            {
                lock (_lock)
                {
                    Leitores.Add(leitor);
                }
            }
        }

        /// <summary>
        /// Exceptions become false so the startup loop logs and retries instead of ending startup.
        /// </summary>
        private async Task<bool> AbrirPortaComunicacao(int porta)
        {
            try
            {
                return await comunicacaoLeitor.AbrirPortaComunicacao(porta);
            }
            catch (Exception e)
            {
                Utils.Erro(e);
                return false;
            }
        }

        /// <summary>
        /// Errors while closing are only logged, so the exit that follows still happens.
        /// </summary>
        private void FecharPortaComunicacao()
        {
            try
            {
                comunicacaoLeitor.FecharPortaComunicacao();
            }
            catch (Exception e)
            {
                Utils.Erro(e);
            }
        }

        /// <summary>
        /// "all" asks whether any entry is blocked; any other value is checked by exact membership.
        /// </summary>
        private bool processoBloqueado(string ns)
        {
            if (ns == "all")
            {
                return syncBloqueada.Count > 0;
            }

            return syncBloqueada.Contains(ns);
        }

        /// <summary>
        /// Each call adds another subscription to every event, so calling it twice runs every
        /// handler twice; IniciarMaquina calls it once after the manager has started.
        /// </summary>
        public void IniciaEventosDriver()
        {
            manager.createEvent.OnCleanUsersDevice += LimpaUsuariosLeitor;
            manager.createEvent.OnReceberDispositivos += RegistraLeitores;
            manager.createEvent.OnReceberDispositivo += RegistrarLeitor;
            manager.createEvent.OnAtualizarDispositivo += UpdateLeitor;
            manager.createEvent.OnDeletarDispositivo += DeletaLeitor;
            manager.createEvent.OnEnviarUsuariosFaciais += RegistraUsuario;
            manager.createEvent.OnEnviarListaUsuariosFaciais += CreateEvent_OnEnviarListaUsuariosFaciais;
            manager.createEvent.OnSolicitaStatusDispositivo += StatusLeitor;
            manager.createEvent.OnAtualizarRelogioDispositivo += EnviaDataHora;
            manager.createEvent.OnBloquearDispositivo += CreateEvent_OnBlockDevice;
            manager.createEvent.OnDesativarEmergencia += CreateEvent_OnDesativarEmergencia;
            manager.createEvent.OnEstadoEmergencia += CreateEvent_OnEstadoEmergencia;
            manager.createEvent.OnIncludeUsuarioFoto += IncluiUsuarioFoto;
            manager.createEvent.OnListaLiberacao += CreateEvent_OnListaLiberacao;
            manager.createEvent.OnEnviarSemFoto += CreateEvent_OnEnviarSemFoto;
            manager.createEvent.OnNotificarEquipamentosOnline += CreateEvent_OnNotificarEquipamentosOnline;
            manager.createEvent.OnNotificarEventoColeta += CreateEvent_OnNotificarEventoColeta;
            manager.createEvent.OnAtualizarAreaControl += CreateEvent_OnAtualizarAreaControl;
        }

        /// <summary>
        /// Handles a full user list for one reader. It runs only when the reader's registration
        /// queue is empty; otherwise the pendency goes to VerificaAguardarPendencia. With a badge
        /// reader it clears the device if the local database has no people for it, then registers
        /// each person whose card technology matches and queues their commands. The pendency is
        /// finalized as succeeded after the loop, also when there is no badge reader or the loop
        /// stopped on an exception.
        /// </summary>
        private async void CreateEvent_OnEnviarListaUsuariosFaciais(object sender, DriverFaceBrimeno.Events.NotificarRegistroUsuario e)
        {
            try
            {
                LeitorFacial leitorFacial = GetInstance().Leitores.FirstOrDefault(a => a.Id == e.IdDevice);

                if (leitorFacial != null)
                {
                    if (!leitorFacial.lstComandosCadastro.Any())
                    {
                        // Records the pendency as the one in progress on this reader;
                        // RemoverUsuarios skips removal requests that carry this same pendency.
                        leitorFacial.PendenciaAtual = e.PendencyId;
                        
                        DriverFaceBrimeno.Entity.Reader leitoraDeCracha = comunicacaoLeitor.BuscarLeitoraCracha(leitorFacial);
                        if (leitoraDeCracha != null)
                        {
                            try
                            {
                                // Clearing happens before any person is registered, and with
                                // validaBanco true it is sent only when VerificaBancoVazio finds
                                // no people stored for the device.
                                RemoverUsuarios(e.IdDevice, true);

                                new DriverFaceBrimeno.Utils().LogInfo($"Recebemos  [{e.listPerson.Count}] usuários com foto e credencial do sistema Senior X", leitorFacial.Id.ToString());

                                foreach (var person in e.listPerson)
                                {
                                    // Besides the yes/no answer, this sets person.card to the
                                    // matching card, which the database and command steps below
                                    // rely on.
                                    bool cartaoAceito = BuscarCartaoTecnologia(person, leitoraDeCracha);


                                    if (cartaoAceito && new DriverFaceBrimenoSqlite().RegistraPessoa(e.IdDevice, person))
                                    {
                                        if (new DriverFaceBrimenoSqlite().InserirComando(leitorFacial, person, (int)Provedor.Constantes.TipoManutencao.EnviarFaces, SaidaWiegand26(leitorFacial)))
                                        {
                                            new DriverFaceBrimeno.Utils().LogInfo($"Pessoa cadastrada na base do Driver > [id: {person.personId} - cartão: {person.card.cardNumber}] - '{person.name}'", e.IdDevice.ToString());

                                            // Commands are loaded only for the card of the person
                                            // that finds the queue empty; while commands are
                                            // pending, ExecutarComando is still called to move the
                                            // queue on.
                                            if (!leitorFacial.lstComandosCadastro.Any())
                                            {
                                                // Convert.ToInt64 throws on a non-numeric card
                                                // number, which ends the person loop through the
                                                // inner catch.
                                                leitorFacial.lstComandosCadastro.AddRange(await comunicacaoLeitor.GerarComandosCadastro(new DriverFaceService.DA.DriverFaceBrimenoSqlite().ListarComandosCadastros(e.IdDevice, Convert.ToInt64(person.card.cardNumber))));
                                            }

                                            comunicacaoLeitor.ExecutarComando(leitorFacial);
                                        }
                                        else
                                        {
                                            new DriverFaceBrimeno.Utils().LogInfo($"Erro ao tentar registrar a seguinte pessoa > [id: {person.personId} - cartão: {person.card.cardNumber}] - '{person.name}'", e.IdDevice.ToString());
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Utils.Erro(ex);
                            }
                        }

                        // Finalized as succeeded regardless of how many people were registered.
                        manager.FinalizePendency(e.PendencyId, true);
                    }
                    else
                    {
                        leitorFacial.VerificaAguardarPendencia(e.PendencyId);
                    }
                }
                else
                {
                    new DriverFaceBrimeno.Utils().LogInfo($"Leitor facial não cadastrado corretamente, Código do dispositivo {e.IdDevice} não encontrado. Pendecia {e.PendencyId} não executada", ComunicacaoLeitor.LEITOR_VAZIO);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar cadastrar os usuários. [DriverFace/Servico/OnlineControllerFace/RegistraUsuarios]");
                new DriverFaceBrimeno.Utils().LogInfo($"Usuários não cadastrados por causa de exceção gerada", ComunicacaoLeitor.LEITOR_VAZIO);

                // Only positive pendency ids are finalized as failed.
                if (e.PendencyId > 0)
                {
                    manager.FinalizePendency(e.PendencyId, false);
                }
            }
        }

        /// <summary>
        /// Applies the area GMT list to every in-memory reader and pushes the clock; the clock
        /// result is not checked. An exception on any reader, such as one without
        /// DispositivoIntegrado, skips the remaining readers and finalizes the pendency as failed.
        /// </summary>
        private void CreateEvent_OnAtualizarAreaControl(object sender, DriverFaceBrimeno.Events.NotificarAtualizaAreaControl e)
        {
            try
            {
                foreach (var leitor in Leitores)
                {
                    DefinirGMTLeitor(e.AreasControl, leitor);
                    // Atualizar o equipamento com a nova area
                    AtualizarRelogioLeitor(leitor);
                }
                
                manager.FinalizePendency(e.idPendencia, true);
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                manager.FinalizePendency(e.idPendencia, false);
            }
        }

        /// <summary>
        /// Asks a reader for its access log, either by date range when initialNSR is 0 or by NSR
        /// range otherwise. The pendency is stored on the reader and not finalized here; an unknown
        /// reader is ignored, and a reader without Cliente throws and is only logged.
        /// </summary>
        private void CreateEvent_OnNotificarEventoColeta(object sender, DriverFaceBrimeno.Events.NotificarEventoColeta e)
        {
            try
            {
                LeitorFacial leitorFacial = Leitores.Find(a => a.Id == e.Coleta.managerDeviceId);

                if (leitorFacial != null)
                {
                    if (e.Coleta.initialNSR == 0)
                    {
                        DriverFaceService.Facial.Comando.ReceberLogAcesso receberLogAcesso = new DriverFaceService.Facial.Comando.ReceberLogAcesso();
                        receberLogAcesso.stn = true;
                        // Only the date part is sent, so the range covers whole days.
                        receberLogAcesso.from = e.Coleta.initialDate.ToString("yyyy-MM-dd");
                        receberLogAcesso.to = e.Coleta.finalDate.ToString("yyyy-MM-dd");
                        leitorFacial.PendenciaAtual = e.Coleta.pendencyId;

                        leitorFacial.Cliente.enviarComando(receberLogAcesso);
                    }
                    else
                    {
                        DriverFaceService.Facial.Comando.ReceberLogAcessoNSR receberLogAcessoNSR = new DriverFaceService.Facial.Comando.ReceberLogAcessoNSR();
                        receberLogAcessoNSR.stn = true;
                        receberLogAcessoNSR.from = e.Coleta.initialNSR;
                        receberLogAcessoNSR.to = e.Coleta.finalNSR;
                        leitorFacial.PendenciaAtual = e.Coleta.pendencyId;

                        leitorFacial.Cliente.enviarComando(receberLogAcessoNSR);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
            }
        }

        /// <summary>
        /// Ends an emergency release on an online reader. EstadoEmergencia is cleared first so the
        /// emergency timer stops releasing, and the pendency is finalized as succeeded before the
        /// device is reconfigured; if a later step throws, the catch finalizes the same pendency
        /// again as failed.
        /// </summary>
        private void CreateEvent_OnDesativarEmergencia(object sender, DriverFaceBrimeno.Events.NotificarBloquearDispositivo e)
        {
            try
            {
                LeitorFacial leitorFacial = Leitores.Find(a => a.Id == e.IdDevice);

                if (leitorFacial != null)
                {
                    if (leitorFacial.Status)
                    {
                        leitorFacial.EstadoEmergencia = false;

                        new DriverFaceBrimeno.Utils().LogInfo($"Leitor [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] Desativou emergência", leitorFacial.NumeroSerial);
                        manager.FinalizePendency(e.PendencyId, true);

                        // The TIPO property is read directly here, case-insensitively, rather than
                        // relying on TipoEquipamento.
                        var propriedadeTipo = leitorFacial?.DispositivoIntegrado?.extensibleConfiguration?.extensiblePropertyList.Find(a => a.key.ToUpper().Equals("TIPO"));

                        if (propriedadeTipo != null)
                        {
                            // Property values are compared as text with the enum number, so "2"
                            // matches only if the Porta value is 2 and a value such as " 2" does
                            // not match.
                            if (propriedadeTipo.value.Equals(((int)DriverFaceService.Servico.BI.Entidade.Extensiveis.Tipo.Porta).ToString()))
                            {
                                // For a door, an offline validation setting with the sensor type
                                // is sent and access is released once more, with a 200 ms pause
                                // before the normal configuration follows.
                                leitorFacial.Cliente.EnviarConfiguracoesServidor(new DriverFaceService.Facial.Comando.ServidorValida((int)Extensiveis.ServidorValida.OFFLINE, 1, BuscarTipoSensor(leitorFacial)));
                                comunicacaoLeitor.LiberarAcesso(leitorFacial);
                                Thread.Sleep(200);
                            }
                        }
                        // Sends the reader's normal configuration again; it only acts when the
                        // socket is open and DispositivoIntegrado is set.
                        ConfigurarEquipamento(leitorFacial);

                        // Disposing stops the periodic release started by the emergency handler.
                        if (leitorFacial.TimerEmergencia != null)
                        {
                            leitorFacial.TimerEmergencia.Dispose();
                            leitorFacial.TimerEmergencia = null;
                        }
                    }
                    else
                    {
                        new DriverFaceBrimeno.Utils().LogInfo($"Comando de Emergencia não foi desativado porque o dispositivo: [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] está OFFLINE", leitorFacial.NumeroSerial);
                        manager.FinalizePendency(e.PendencyId, false);
                    }

                }
                else
                {
                    new DriverFaceBrimeno.Utils().LogInfo($"Comando de Bloqueio não realizado, porque o equipamento de ID [{e.IdDevice}] não foi encontrado na lista de leitores comunicando", ComunicacaoLeitor.LEITOR_VAZIO);
                    manager.FinalizePendency(e.PendencyId, false);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar deletar o leitor de id [{e.IdDevice}]. [DriverFace/Servico/OnlineControllerFace/DeletaLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo($"Exceção gerada ao tentar deletar o leitor facial.", ComunicacaoLeitor.LEITOR_VAZIO);
                manager.FinalizePendency(e.PendencyId, false);
            }
        }

        private void CreateEvent_OnNotificarEquipamentosOnline(object sender, EventArgs e)
        {
            List<LeitorFacial> leitores;
            // A copy taken under the lock the refresh writes under, so adding or removing a reader
            // meanwhile does not break the loop.
            lock (_lock)
            {
                leitores = Leitores.ToList();
            }
            foreach (var leitor in leitores)
            {
                // Only readers with an open socket are asked for their pending work.
                if (leitor != null && leitor.Cliente != null && leitor.Cliente.State == WebSocketState.Open)
                {
                    comunicacaoLeitor.SolicitarPendenciasLeitorOnline(leitor);
                }
            }
        }

        /// <summary>
        /// Sends the people without a photo to a reader. The count asked for is QtdUsuarios minus
        /// QtdPessoasFoto: 120 users with 100 photos asks for 20 people. Commands are inserted for
        /// each, then all stored commands for the device are appended to the queue, whether or not
        /// it was empty, and execution is started.
        /// </summary>
        private async void CreateEvent_OnEnviarSemFoto(object sender, DriverFaceBrimeno.Events.NotificarEnvioPessoasSemFoto e)
        {
            var leitor = Leitores.Find(a => a.Id == e.dispositivo);

            if (leitor != null)
            {
                var qtdSemFoto = (leitor.QtdUsuarios - e.QtdPessoasFoto);

                // Sistema is set during startup, so this handler depends on ValidacoesIniciais
                // having succeeded.
                var personsWithoutPhoto = Sistema.BuscarPessoasSemFoto(e.dispositivo, qtdSemFoto);

                foreach (var person in personsWithoutPhoto)
                {
                    Sistema.InserirComando(leitor, person, (int)Provedor.Constantes.TipoManutencao.EnviarFaces, SaidaWiegand26(leitor));
                }

                leitor.lstComandosCadastro.AddRange(await comunicacaoLeitor.GerarComandosCadastro(new DriverFaceService.DA.DriverFaceBrimenoSqlite().ListarComandosCadastros(leitor.Id)));

                comunicacaoLeitor.ExecutarComando(leitor);


            }
        }

        /// <summary>
        /// Replaces a reader's card list. With an empty queue and a badge reader it clears all
        /// users on the device, deletes the reader's cards in the local database, then inserts and
        /// sends each card whose technology matches, one at a time. A busy queue hands the pendency
        /// to VerificaAguardarPendencia and returns without finalizing it. An unknown reader falls
        /// through and is finalized as succeeded.
        /// </summary>
        private async void CreateEvent_OnListaLiberacao(object sender, DriverFaceBrimeno.Events.NotificarListaLiberacao e)
        {
            try
            {
                LeitorFacial leitor = Leitores.Find(a => a.Id == e.Dispositivo);

                if (leitor != null)
                {
                    if (!leitor.lstComandosCadastro.Any())
                    {
                        leitor.PendenciaAtual = e.idPendencia;

                        DriverFaceBrimeno.Entity.Reader leitoraDeCracha = comunicacaoLeitor.BuscarLeitoraCracha(leitor);
                        if (leitoraDeCracha != null)
                        {
                            // validaBanco is false here, so the device is cleared without checking
                            // the local database first.
                            RemoverUsuarios(e.Dispositivo, false);
                            Sistema.ExcluirCartao(leitor.Id);

                            new DriverFaceBrimeno.Utils().LogInfo($"Recebemos lista de liberação com {e.ListaCartoes.Count} credenciais.", leitor.Id.ToString());

                            foreach (var item in e.ListaCartoes)
                            {
                                try
                                {
                                    // Cards with a different technology are skipped without a log
                                    // entry.
                                    if (leitoraDeCracha.ReaderTechnology.Equals(item.CardTechnology))
                                    {
                                        // Each card gets its own try, so a failing card is logged
                                        // and the next one is still processed.
                                        Sistema.InserirCartao(leitor.Id, item.OwnerId, item.CardNumber, item.Name);
                                        Sistema.InserirComando(leitor, FormarPessoaSemFoto(item), (int)Provedor.Constantes.TipoManutencao.EnviarFaces, SaidaWiegand26(leitor));

                                        // Awaited per card, so each card's commands are generated
                                        // before the next card is inserted.
                                        await EnviarCartaoLeitorFacial(leitor, item.Name);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Utils.Erro("Falha ao inserir " + item.Name + " na base do Driver. Erro -> " + ex.Message);
                                }
                            }
                        }
                        // Cleared after the list so later removal requests for this reader are no
                        // longer skipped by the pendency check in RemoverUsuarios.
                        leitor.PendenciaAtual = 0;
                    }
                    else
                    {
                        leitor.VerificaAguardarPendencia(e.idPendencia);
                        return;
                    }
                }

                manager.FinalizePendency(e.idPendencia, true);
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                manager.FinalizePendency(e.idPendencia, false);
            }
        }

        /// <summary>
        /// Loads every stored command for the reader only when its queue is empty, then starts
        /// execution; errors are logged with the person's name and the reader description and not
        /// rethrown.
        /// </summary>
        private async Task EnviarCartaoLeitorFacial(LeitorFacial leitor, string name)
        {
            try
            {
                if (!leitor.lstComandosCadastro.Any())
                {
                    leitor.lstComandosCadastro.AddRange(
                        await comunicacaoLeitor.GerarComandosCadastro(
                            new DriverFaceBrimenoSqlite().ListarComandosCadastros(leitor.Id)));
                }

                comunicacaoLeitor.ExecutarComando(leitor);
            }
            catch (Exception erro)
            {
                Utils.Erro($"Não foi possível enviar {name} para o leitor facial {leitor.Descricao} -> {erro.Message}");
            }
        }

        /// <summary>
        /// Sends a single-item list through the list overload of FinalizePendency, with error code
        /// 344 and the operation "KEEP_PENDENCY".
        /// </summary>
        private void FinalizarPendenciaComErro(int pendencyId)
        {
            DriverFaceBrimeno.Entity.Pendencys.PendencyRemove pendencia = new DriverFaceBrimeno.Entity.Pendencys.PendencyRemove();
            pendencia.pendencyId = pendencyId;
            pendencia.errorCode = 344; // Tentativa de finalizar
            pendencia.operation = "KEEP_PENDENCY";

            List<DriverFaceBrimeno.Entity.Pendencys.PendencyRemove> pendencias = new List<DriverFaceBrimeno.Entity.Pendencys.PendencyRemove>();
            pendencias.Add(pendencia);

            manager.FinalizePendency(pendencias);
        }

        /// <summary>
        /// Builds a person from a card with only name, technology and number filled; personId keeps
        /// its default, and a failure part way returns the partly filled person.
        /// </summary>
        private DriverFaceBrimeno.Entity.Person FormarPessoaSemFoto(DriverFaceBrimeno.Entity.AccessCard item)
        {
            DriverFaceBrimeno.Entity.Person person = new DriverFaceBrimeno.Entity.Person();

            try
            {
                person.card = new DriverFaceBrimeno.Entity.Card();
                person.name = item.Name;
                person.card.cardTechnology = item.CardTechnology;
                person.card.cardNumber = item.CardNumber.ToString();
            }
            catch (Exception)
            {

            }

            return person;
        }

        /// <summary>
        /// Starts an emergency release on an online reader. It sends a validation setting, waits
        /// 200 ms, releases access, marks the reader in emergency, finalizes the pendency with the
        /// release result, and starts a timer that keeps releasing until OnDesativarEmergencia
        /// clears the flag and disposes the timer.
        /// </summary>
        private void CreateEvent_OnEstadoEmergencia(object sender, DriverFaceBrimeno.Events.NotificarStatusEntrada e)
        {
            try
            {
                LeitorFacial leitorFacial = Leitores.Find(a => a.Id == e.Dispositivo);

                if (leitorFacial != null)
                {
                    if (leitorFacial.Status)
                    {
                        // Release interval in milliseconds: 1300 ms by default, 60000 ms for a
                        // door.
                        int tempoTrackerLoop = 1300;

                        DriverFaceService.Facial.Comando.ServidorValida faceValida = new DriverFaceService.Facial.Comando.ServidorValida((int)Extensiveis.ServidorValida.OFFLINE, 1, BuscarTipoSensor(leitorFacial));
                        DriverFaceBrimeno.Entity.Reader facial = comunicacaoLeitor.BuscarFacial(leitorFacial);

                        // TipoEquipamento is set by ConfiguraCatracaEasy during
                        // ConfigurarEquipamento, so a door is only recognized here if the reader
                        // was configured with a TIPO property before.
                        if (leitorFacial.TipoEquipamento == DriverFaceService.Servico.BI.Entidade.Extensiveis.Tipo.Porta)
                        {
                            faceValida = new DriverFaceService.Facial.Comando.ServidorValida((int)Extensiveis.ServidorValida.OFFLINE, 99, (int)Extensiveis.TipoSensor.Sem_Sensor_Porta);
                            tempoTrackerLoop = 60000;
                        }

                        // The 200 ms pause after the configuration is sent comes before the
                        // release.
                        leitorFacial.Cliente.EnviarConfiguracoesServidor(faceValida);
                        Thread.Sleep(200);

                        bool respostaLiberar = comunicacaoLeitor.LiberarAcesso(leitorFacial);

                        new DriverFaceBrimeno.Utils().LogInfo($"Leitor [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] Acesso liberado via software", leitorFacial.NumeroSerial);
                        leitorFacial.EstadoEmergencia = true;
                        manager.FinalizePendency(e.idPendencia, respostaLiberar);

                        // A due time of 0 makes the first callback run at once; the device id is
                        // passed as state and looked up again on every tick.
                        leitorFacial.TimerEmergencia = new Timer(TimerCallback, e.Dispositivo, 0, tempoTrackerLoop);
                    }
                    else
                    {
                        new DriverFaceBrimeno.Utils().LogInfo($"Comando de Emergencia não realizado porque o dispositivo: [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] está OFFLINE", leitorFacial.NumeroSerial);
                        manager.FinalizePendency(e.idPendencia, false);
                    }

                }
                else
                {
                    new DriverFaceBrimeno.Utils().LogInfo($"Comando de Emergencia não realizado, porque o equipamento de ID [{e.Dispositivo}] não foi encontrado na lista de leitores comunicando", ComunicacaoLeitor.LEITOR_VAZIO);
                    manager.FinalizePendency(e.idPendencia, false);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar receber o comando de emergencia o leitor de id [{e.Dispositivo}]. [DriverFacial/Servico/OnlineControllerFace/DeletaLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo($"Exceção gerada ao tentar tratar o comando de emergencia o leitor facial.", ComunicacaoLeitor.LEITOR_VAZIO);
                manager.FinalizePendency(e.idPendencia, false);
            }

        }

        /// <summary>
        /// Runs on a timer thread. A reader no longer in Leitores, or one whose EstadoEmergencia is
        /// false, makes the tick do nothing, but the timer keeps firing until it is disposed.
        /// </summary>
        private void TimerCallback(object? state)
        {
            int dispositivo = (int)state;
            LeitorFacial leitorFacial = Leitores.Find(a => a.Id == dispositivo);

            if (leitorFacial != null && leitorFacial.EstadoEmergencia)
            {
                comunicacaoLeitor.LiberarAcesso(leitorFacial);
            }
        }

        /// <summary>
        /// Blocks or unblocks an online reader and finalizes the pendency as succeeded without
        /// checking the device's reply; an offline or unknown reader finalizes it as failed.
        /// </summary>
        private void CreateEvent_OnBlockDevice(object sender, DriverFaceBrimeno.Events.NotificarBloquearDispositivo e)
        {
            try
            {
                LeitorFacial leitorFacial = Leitores.Find(a => a.Id == e.IdDevice);

                if (leitorFacial != null)
                {
                    if (leitorFacial.Status)
                    {
                        if (e.Block)
                        {
                            comunicacaoLeitor.BloquearDispositivo(leitorFacial);
                            new DriverFaceBrimeno.Utils().LogInfo($"Leitor [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] Bloqueado", leitorFacial.NumeroSerial);
                        }
                        else
                        {
                            comunicacaoLeitor.DesbloquearDispositivo(leitorFacial);
                            new DriverFaceBrimeno.Utils().LogInfo($"Leitor [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] Desbloqueado", leitorFacial.NumeroSerial);
                        }
                        manager.FinalizePendency(e.PendencyId, true);
                    }
                    else
                    {
                        new DriverFaceBrimeno.Utils().LogInfo($"Comando de Bloqueio não realizado porque o dispositivo: [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] está OFFLINE", leitorFacial.NumeroSerial);
                        manager.FinalizePendency(e.PendencyId, false);
                    }

                }
                else
                {
                    new DriverFaceBrimeno.Utils().LogInfo($"Comando de Bloqueio não realizado, porque o equipamento de ID [{e.IdDevice}] não foi encontrado na lista de leitores comunicando", ComunicacaoLeitor.LEITOR_VAZIO);
                    manager.FinalizePendency(e.PendencyId, false);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar deletar o leitor de id [{e.IdDevice}]. [DriverFace/Servico/OnlineControllerFace/DeletaLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo($"Exceção gerada ao tentar deletar o leitor facial.", ComunicacaoLeitor.LEITOR_VAZIO);
                manager.FinalizePendency(e.PendencyId, false);
            }
        }

        /// <summary>
        /// Single-user removal requested by the platform; the work and the pendency handling are in
        /// the four-argument RemoverUsuarios.
        /// </summary>
        private void LimpaUsuariosLeitor(object sender, DriverFaceBrimeno.Events.NotificarRemoverTodos e)
        {
            RemoverUsuarios(e.IdDevice, e.PendencyId, e.CardNumber, e.IdUser);
        }

        /// <summary>
        /// Removes one user from a reader by card number. Nothing happens, and the pendency is not
        /// finalized, when the reader is unknown or the pendency equals the reader's
        /// PendenciaAtual. Otherwise the card is resolved, the deletion is sent if the socket is
        /// open, and the pendency is finalized as succeeded even when it could not be sent.
        /// </summary>
        private void RemoverUsuarios(long IdDevice, int pendencia, string cartao, int idUsuario)
        {
            try
            {
                var leitor = Leitores.Find(a => a.Id == IdDevice);

                //BUSCANDO ID USUARIO A SER EXCLUIDO

                //BUSCA O CARTAO SENIOR ATRAVES DO ID
                // COMO A SENIOR AINDA NAO PEGA TOTALMENTE A INFORMAÇÃO DO ID, FAZEMOS ESSA VERIFICAÇÃO MANUAL

                if (leitor != null && pendencia != leitor.PendenciaAtual)
                {
                    // With card "0" and user 57, the card number is looked up by user id; a
                    // non-empty card other than "0" is used as given.
                    cartao = VerificarCartaoSenior(cartao, idUsuario, leitor);

                    // An empty result or "0" means no card could be resolved, so the pendency is
                    // finalized as failed.
                    if (!string.IsNullOrEmpty(cartao) && !cartao.Equals("0"))
                    {
                        DriverFaceService.Facial.Comando.ExcluirUsuario usuarioLimpar = new DriverFaceService.Facial.Comando.ExcluirUsuario();
                        // The deletion command is keyed by the card number as Int64; a non-numeric
                        // card throws and is only logged.
                        usuarioLimpar = usuarioLimpar.MontarComando<DriverFaceService.Facial.Comando.ExcluirUsuario>(Convert.ToInt64(cartao));

                        if (leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open)
                        {
                            leitor.Cliente.enviarComando(usuarioLimpar);
                        }
                        manager.FinalizePendency(pendencia, true);
                    }
                    else
                    {
                        manager.FinalizePendency(pendencia, false);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.Erro(e);
            }
        }

        /// <summary>
        /// Sends a remove-all command, keyed by the device id, to an open reader. With validaBanco
        /// true it is sent only when the local database holds no people for the device. No pendency
        /// is finalized here.
        /// </summary>
        private void RemoverUsuarios(long IdDevice, bool validaBanco)
        {
            try
            {
                var leitor = Leitores.Find(a => a.Id == IdDevice);

                if (leitor != null)
                {
                    if (!validaBanco || VerificaBancoVazio(IdDevice))       
                    {
                        DriverFaceService.Facial.Comando.RemoverTodos usuarioLimpar = new DriverFaceService.Facial.Comando.RemoverTodos();
                        usuarioLimpar = usuarioLimpar.MontarComando<DriverFaceService.Facial.Comando.RemoverTodos>(IdDevice);

                        if (leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open)
                        {
                            leitor.Cliente.enviarComando(usuarioLimpar);
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
                Utils.Erro(e);
            }
        }

        /// <summary>
        /// Asks for at most one person stored for the device; none found means empty. An exception
        /// returns false, so a failed check never leads to clearing the device.
        /// </summary>
        private bool VerificaBancoVazio(long dispositivo)
        {
            try
            {
                var pessoasNaBase = Sistema.BuscarPessoasSemFoto(dispositivo, 1);

                return pessoasNaBase.Count() <= 0;
            } catch (Exception ex)
            {
                Utils.Erro(ex);
            }
            
            return false;
        }

        /// <summary>
        /// Returns the given card unless the user id is positive and the card is empty or "0". Then
        /// it uses the card stored locally for that user and device, or else asks the manager and
        /// takes the first card, returning "" when there is none. An exception is logged and the
        /// value found so far is returned.
        /// </summary>
        private string VerificarCartaoSenior(string cartao, int idusuario, LeitorFacial leitor)
        {
            string cartaoFormatado = cartao;

            try
            {
                if (idusuario > 0)
                {
                    if (string.IsNullOrEmpty(cartao) || cartao.Equals("0"))
                    {
                        DriverFaceBrimeno.Entity.Person person = Sistema.BuscarPessoaCadastrada(idusuario, leitor.Id);

                        if (person == null)
                        {
                            // .Result blocks this thread until the manager answers.
                            DriverFaceBrimeno.Entity.PersonInfo pessoaId = GetInstance().manager.RequestPersonID(leitor.Id, idusuario).Result;

                            if (pessoaId != null && pessoaId.cards != null && pessoaId.cards.Count > 0)
                            {
                                cartaoFormatado = pessoaId.cards[0].cardNumber;
                            }
                            else return "";
                        }
                        else
                        {
                            cartaoFormatado = person.card.cardNumber;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Erro("Cartão não encontrado na exclusão, devido ao erro " + ex.Message);
            }

            return cartaoFormatado;
        }

        /// <summary>
        /// Handles the full device list from the platform. Against the in-memory readers it deletes
        /// from the database readers no longer on the platform, updates the ones still there,
        /// inserts new ones into the database, then configures every in-memory reader. The
        /// in-memory list changes only when AtualizarLeitores next reloads it.
        /// </summary>
        public void RegistraLeitores(object sender, DriverFaceBrimeno.Events.NotificarRegistroDispositivo e)
        {
            try
            {
                DriverFaceBrimenoSqlite driverFaceBase = new DriverFaceBrimenoSqlite();

                // This is the in-memory list, not a database read, so readers known only to the
                // database are treated as new.
                List<LeitorFacial> leitoresBase = GetInstance().Leitores;

                RemoverLeitorNaoConfigurado(e, driverFaceBase, leitoresBase);

                AtualizarLeitoresCadastrados(e, driverFaceBase, leitoresBase);

                CadastrarLeitoresNovos(e, driverFaceBase, leitoresBase);

                foreach (LeitorFacial l in leitoresBase)
                {
                    ConfigurarEquipamento(l);
                }

            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar cadastrar o leitore [{e.Device.Id}]. [DriverFace/Servico/OnlineControllerFace/RegistraLeitores]");
                new DriverFaceBrimeno.Utils().LogInfo($"Leitor não cadastrad por causa de exceção gerada", ComunicacaoLeitor.LEITOR_VAZIO);
            } finally
            {
                // Set even after an exception so startup can continue past the wait for devices.
                recebeuEquipamentos = true;
            }
        }

        /// <summary>
        /// Inserts into the database each platform device whose id is not in the in-memory list.
        /// </summary>
        private void CadastrarLeitoresNovos(DriverFaceBrimeno.Events.NotificarRegistroDispositivo e, DriverFaceBrimenoSqlite driverFaceBase, List<LeitorFacial> leitoresBase)
        {
            foreach (var device in e.Devices)
            {
                var leitorEncontradoBase = leitoresBase.Find(a => a.Id == device.Id);

                if (leitorEncontradoBase == null)
                {
                    driverFaceBase.RegistraLeitores(device, false);
                }
            }
        }

        /// <summary>
        /// For each in-memory reader also on the platform, the local serial number, sync flag and
        /// status overwrite the platform values, while the Gmt comes from the platform. The merged
        /// device is kept as DispositivoIntegrado, saved and pushed to the reader.
        /// </summary>
        private void AtualizarLeitoresCadastrados(DriverFaceBrimeno.Events.NotificarRegistroDispositivo e, DriverFaceBrimenoSqlite driverFaceBase, List<LeitorFacial> leitoresBase)
        {
            // Atualizar
            foreach (var leitor in leitoresBase)
            {
                var deviceCloud = e.Devices.Find(a => a.Id == leitor.Id);

                if (deviceCloud != null)
                {
                    if (!string.IsNullOrEmpty(leitor.NumeroSerial))
                    {
                        new DriverFaceBrimeno.Utils().LogInfo($"Leitor de IP [{deviceCloud.NetworkIdentification}] já cadastrado para o id [{deviceCloud.Id}]", leitor.NumeroSerial);
                    }

                    new DriverFaceBrimeno.Utils().LogInfo($"Leitor de IP [{deviceCloud.NetworkIdentification}] já cadastrado para o id [{deviceCloud.Id}]");

                    // The description is set to the serial number, not kept from the platform.
                    deviceCloud.SerialNumber = leitor.NumeroSerial;
                    deviceCloud.Description = leitor.NumeroSerial;
                    deviceCloud.Sincronized = leitor.Sincronizado;
                    deviceCloud.Status = leitor.Status;
                    leitor.Gmt = deviceCloud.Gmt;
                    // Assigned before ConfigurarEquipamento, which does nothing without
                    // DispositivoIntegrado.
                    leitor.DispositivoIntegrado = deviceCloud;
                    driverFaceBase.AtualizaLeitor(deviceCloud);

                    // Enviar configurações do leitor para cadastrar as senhas de usuário
                    ConfigurarEquipamento(leitor);
                }
            }
        }

        /// <summary>
        /// Deletes from the database every listed reader whose id is not in the platform list:
        /// readers {1, 2, 3} against platform {2, 3, 4} delete reader 1. Only the database is
        /// changed.
        /// </summary>
        private static void RemoverLeitorNaoConfigurado(DriverFaceBrimeno.Events.NotificarRegistroDispositivo e, DriverFaceBrimenoSqlite driverFaceBase, List<LeitorFacial> leitoresBase)
        {
            // Remove os leitores que foram cadastrados na base porém não existem mais cadastrados na plataforma
            var idsPlataforma = new HashSet<long>(e.Devices.Select(x => x.Id));

            var leitoresRemovidos = leitoresBase.Where(x => !idsPlataforma.Contains(x.Id)).ToList();

            foreach (var leitor in leitoresRemovidos)
            {
                driverFaceBase.DeletaLeitor(leitor.Id);
            }
        }

        /// <summary>
        /// Adds or updates one device. The first database reader with the same id gets the local
        /// serial, sync and status merged in, is saved, configured and sent its admin user; with no
        /// match the device is inserted as new.
        /// </summary>
        private void RegistrarLeitor(object sender, DriverFaceBrimeno.Events.NotificarRegistroDispositivo e)
        {
            try
            {
                bool update = false;

                // Readers are read from the database here; a reader already in the in-memory list
                // is the one that gets the Gmt, the configuration and the admin user, since only it
                // holds the connection.
                List<LeitorFacial> leitoresBase = new DriverFaceBrimenoSqlite().Leitores();

                foreach (var leitor in leitoresBase)
                {
                    if (leitor.Id == e.Device.Id)
                    {
                        // A reader not in memory falls back to the database object;
                        // ConfigurarEquipamento needs an open connection and DispositivoIntegrado,
                        // which this path does not set.
                        LeitorFacial leitorAtivo = Leitores.Find(a => a.Id == leitor.Id) ?? leitor;
                        e.Device.SerialNumber = leitor.NumeroSerial;
                        e.Device.Description = leitor.NumeroSerial;
                        e.Device.Sincronized = leitor.Sincronizado;
                        e.Device.Status = leitor.Status;
                        leitorAtivo.Gmt = e.Device.Gmt;
                        new DriverFaceBrimenoSqlite().AtualizaLeitor(e.Device);

                        // Enviar configurações do leitor para cadastrar as senhas de usuário
                        ConfigurarEquipamento(leitorAtivo);

                        // The admin user and password come from the incoming device, not from the
                        // stored reader.
                        GerarComandoAdmin(leitorAtivo, e.Device);

                        update = true;
                        break;
                    }
                }
                if (!update)
                {
                    new DriverFaceBrimenoSqlite().RegistraLeitores(e.Device, false);
                    new DriverFaceBrimeno.Utils().LogInfo($"Leitor de id [{e.Device.Id}] cadastrado com sucesso");
                }

                // The pendency is finalized for a positive id, whether the reader was inserted or
                // updated.
                if (e.PendencyId > 0)
                {
                    manager.FinalizePendency(e.PendencyId, true);
                }

            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar cadastrar o leitore [{e.Device.Id}]. [DriverFace/Servico/OnlineControllerFace/RegistraLeitores]");
                new DriverFaceBrimeno.Utils().LogInfo($"Leitor não cadastrad por causa de exceção gerada", ComunicacaoLeitor.LEITOR_VAZIO);

                if (e.PendencyId > 0)
                {
                    manager.FinalizePendency(e.PendencyId, false);
                }

            }
        }

        /// <summary>
        /// Keeps the reader's admin user in step with the device credentials. With both user name
        /// and password, the admin send is queued unless a deletion for the same admin id is
        /// already queued; without them, a deletion of the admin id is queued. Either way execution
        /// is started; a null device does nothing.
        /// </summary>
        public void GerarComandoAdmin(LeitorFacial leitor, DriverFaceBrimeno.Entity.Device device)
        {
            DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro usuarioBanco = new DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro();

            if (device != null && !string.IsNullOrEmpty(device.UserName) && !string.IsNullOrEmpty(device.Password))
            {
                BuscarUsuario(device, usuarioBanco);

                usuarioBanco.Nome = device.UserName;

                // The check looks only for pending deletion commands with the same enroll id.
                if (!VerificarExistencia(leitor, usuarioBanco))
                {
                    leitor.lstComandosCadastro.Add(comunicacaoLeitor.GerarEnvioUsuarioSenhaAdmin(usuarioBanco, device.Password));
                }

                comunicacaoLeitor.ExecutarComando(leitor);

            }
            else if (device != null)
            {
                BuscarUsuario(device, usuarioBanco);

                leitor.lstComandosCadastro.Add(comunicacaoLeitor.gerarComandoExclusao(usuarioBanco));

                comunicacaoLeitor.ExecutarComando(leitor);
            }
        }

        /// <summary>
        /// True only when the queue holds an ExcluirUsuario whose enrollid equals the user's id; an
        /// empty queue or an exception gives false.
        /// </summary>
        private bool VerificarExistencia(LeitorFacial leitor, DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro usuario)
        {
            try
            {
                if (leitor.lstComandosCadastro.Any())
                {
                    // The pattern match skips every other command type in the queue.
                    if (leitor.lstComandosCadastro.FindAll(a => a is DriverFaceService.Facial.Comando.ExcluirUsuario excluir
                                                            && excluir.enrollid == usuario.IdUsuario).Any())
                        return true;
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
            }

            return false;
        }

        /// <summary>
        /// Uses the ID_CARTAO_ADMIN property, matched case-insensitively, when it passes
        /// Utils.Isnumero; otherwise the fixed ID_CARTAO_ADMIN constant.
        /// </summary>
        private static void BuscarUsuario(DriverFaceBrimeno.Entity.Device device, DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro usuarioBanco)
        {
            var idCartaoAdmin = device.extensibleConfiguration.extensiblePropertyList.Find(a => a.key.ToUpper().Equals("ID_CARTAO_ADMIN"));

            if (idCartaoAdmin != null && Utils.Isnumero(idCartaoAdmin.value))
            {

                usuarioBanco.IdUsuario = Convert.ToInt64(idCartaoAdmin.value);
            }
            else
            {
                usuarioBanco.IdUsuario = Provedor.Constantes.ID_CARTAO_ADMIN;
            }
        }

        /// <summary>
        /// Sets an online reader's GMT from the area list and finalizes the pendency with the
        /// result of the clock update; offline and unknown readers finalize it as failed.
        /// </summary>
        private void EnviaDataHora(object sender, DriverFaceBrimeno.Events.NotificarAtualizarRelogio e)
        {
            try
            {
                LeitorFacial leitorFacial = Leitores.Find(a => a.Id == e.IdDevice);

                if (leitorFacial != null)
                {
                    if (leitorFacial.Status)
                    {
                        DefinirGMTLeitor(e.Gmt, leitorFacial);
                        manager.FinalizePendency(e.PendencyId, AtualizarRelogioLeitor(leitorFacial));
                    }
                    else
                    {
                        new DriverFaceBrimeno.Utils().LogInfo($"Data e hora não atualizadas pois o Leitor [{leitorFacial.Id}: {leitorFacial.NumeroSerial}] está OFFLINE", leitorFacial.NumeroSerial);
                        manager.FinalizePendency(e.PendencyId, false);
                    }
                }
                else
                {
                    new DriverFaceBrimeno.Utils().LogInfo($"Data e hora não atualizadas pois o Leitor [{e.IdDevice}] não foi encontrado na lista de leitores comunicando", ComunicacaoLeitor.LEITOR_VAZIO);
                    manager.FinalizePendency(e.PendencyId, false);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar deletar o leitor de id [{e.IdDevice}]. [DriverFace/Servico/OnlineControllerFace/DeletaLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo($"Exceção gerada ao tentar deletar o leitor facial.", ComunicacaoLeitor.LEITOR_VAZIO);
                manager.FinalizePendency(e.PendencyId, false);
            }
        }

        /// <summary>
        /// Takes the GMT of the area matching the reader's AreaId. Values are minutes from UTC, as
        /// used by AtualizarRelogioLeitor, so -180 is UTC-3. A reader without DispositivoIntegrado
        /// throws here.
        /// </summary>
        private void DefinirGMTLeitor(List<DriverFaceBrimeno.Entity.Pendencys.DeviceGmt> gmt, LeitorFacial leitor)
        {
            var gmtArea = gmt.Find(a => a.id == leitor.DispositivoIntegrado.AreaId); // buscando gmt do dispositivo através da área

            if (gmtArea != null) // caso tenha área desse equipamento usa o gmt correto
            {
                leitor.Gmt = gmtArea.gmt;
            }
            else
            {
                leitor.Gmt = -180; // se não tiver gmt coloca o padrão AMERICA DO SUL
            }
        }

        /// <summary>
        /// Saves the reader, then sends it UTC shifted by its Gmt. Requires only a non-null
        /// Cliente, not an open state. Returns false with no client or on any exception.
        /// </summary>
        private bool AtualizarRelogioLeitor(LeitorFacial leitor)
        {
            try
            {

                if (leitor.Cliente != null)
                {
                    // The reader is saved before the clock command, so its Gmt is stored even if
                    // sending fails.
                    new DriverFaceBrimenoSqlite().AtualizaLeitor(leitor);

                    DateTime data = DateTime.Now;

                    // The reader's time is UTC plus its Gmt in minutes. For example, 15:00 UTC
                    // gives a reader with Gmt -180 12:00, whatever the machine's zone.
                    data = DateTime.UtcNow.AddMinutes(leitor.Gmt);
                    // The time sent is 500 ms later than the computed time.
                    leitor.Cliente.EnviarComandoAtualizarData(data.AddMilliseconds(500));

                    new DriverFaceBrimeno.Utils().LogInfo($"Leitor [{leitor.Id}: {leitor.NumeroSerial}] com data e hora atualizados", leitor.NumeroSerial);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes only the database record; the reader leaves memory when AtualizarLeitores no
        /// longer finds its IP.
        /// </summary>
        private void DeletaLeitor(object sender, DriverFaceBrimeno.Events.NotificarExcluirDispositivo e)
        {
            try
            {
                new DriverFaceBrimenoSqlite().DeletaLeitor(e.IdDevice);
                new DriverFaceBrimeno.Utils().LogInfo($"Leitor deletado com sucesso");
                manager.FinalizePendency(e.PendencyId, true);
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar deletar o leitor de id [{e.IdDevice}]. [DriverFace/Servico/OnlineControllerFace/DeletaLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo($"Exceção gerada ao tentar deletar o leitor facial.", ComunicacaoLeitor.LEITOR_VAZIO);
                manager.FinalizePendency(e.PendencyId, false);
            }
        }

        /// <summary>
        /// Updates a device already in memory. Local sync, status and serial overwrite the incoming
        /// values, and the GMT is taken from the manager by area. The admin credentials are kept on
        /// the reader, saved, and the pendency finalized before the device is reconfigured and sent
        /// its admin user. A device not in memory is inserted into the database as new.
        /// </summary>
        private void UpdateLeitor(object sender, DriverFaceBrimeno.Events.NotificarAtualizacaoDispositivo e)
        {
            try
            {
                foreach (var leitor in Leitores)
                {

                    if (leitor.Id == e.Device.Id)
                    {
                        e.Device.Sincronized = leitor.Sincronizado;
                        e.Device.Status = leitor.Status;
                        e.Device.SerialNumber = leitor.NumeroSerial;
                        e.Device.Description = leitor.NumeroSerial;

                        // Buscar GMT do Device
                        manager.VerificationGmt(e.Device.AreaId);
                        // VerificationGmt leaves its answer in the shared manager.gmtDevice field,
                        // so it is read straight after the call and reset to 0 so a later lookup
                        // does not reuse it.
                        e.Device.Gmt = manager.gmtDevice;
                        manager.gmtDevice = 0;

                        // Guardando usuário e senha SENIOR

                        leitor.SenhaAdmin = e.Device.Password;
                        leitor.UsuarioAdmin = e.Device.UserName;

                        // Saved before the pendency is finalized; a failure here goes to the catch
                        // and finalizes it as failed.
                        new DriverFaceBrimenoSqlite().AtualizaLeitor(e.Device);
                        new DriverFaceBrimeno.Utils().LogInfo($"Leitor [{e.Device.Id}] atualizado com sucesso", leitor.NumeroSerial);

                        if (e.PendencyId > 0)
                        {
                            manager.FinalizePendency(e.PendencyId, true);
                        }

                        // Must come before ConfigurarEquipamento, which does nothing without
                        // DispositivoIntegrado.
                        leitor.DispositivoIntegrado = e.Device;
                        // Enviar configurações do leitor para cadastrar as senhas de usuário
                        ConfigurarEquipamento(leitor);

                        GerarComandoAdmin(leitor, e.Device);
                        return;
                    }
                }

                // This branch runs only when no in-memory reader has the device id.
                new DriverFaceBrimeno.Utils().LogInfo($"Leitor novo cadastrado");
                DriverFaceBrimenoSqlite driverFaceBase = new DriverFaceBrimenoSqlite();

                List<LeitorFacial> leitoresBase = GetInstance().Leitores;

                driverFaceBase.RegistraLeitores(e.Device, false);

                if (e.PendencyId > 0)
                {
                    manager.FinalizePendency(e.PendencyId, true);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao atualizar o leitor de id [{e.Device.Id}]. [DriverFace/Servico/OnlineControllerFace/UpdateLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo($"Leitor não atualizado por causa de exceção gerada", ComunicacaoLeitor.LEITOR_VAZIO);

                if (e.PendencyId > 0)
                {
                    manager.FinalizePendency(e.PendencyId, false);
                }

            }
        }

        private async void StatusLeitor(object sender, DriverFaceBrimeno.Events.NotificarStatusDispositivo e)
        {
            try
            {
                LeitorFacial leitorFacial = Leitores.Find(a => a.Id == e.IdDevice);

                // The offline branch, also taken by a reader that never connected, reports the
                // status with empty data but does not finalize the pendency.
                if (leitorFacial != null && leitorFacial.Cliente?.State == WebSocketSharp.WebSocketState.Open)
                {
                    // Reports serial number, maximum faces, maximum users and firmware from the
                    // in-memory reader.
                    manager.NotificationDeviceStatus(e.PendencyId, e.IdDevice, leitorFacial.NumeroSerial, true,
                        leitorFacial.MaximoFaces, leitorFacial.MaximoUsuarios, leitorFacial.Firmware);
                    manager.FinalizePendency(e.PendencyId, true);

                    new DriverFaceBrimeno.Utils().LogInfo("Leitor [Id: [" + e.IdDevice.ToString() + "] com sucesso!");
                }
                else
                {
                    manager.NotificationDeviceStatus(e.PendencyId, e.IdDevice, "", false, 0, 0, "");
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao buscar status do leitor de id [{e.IdDevice}]. [DriverFace/Servico/OnlineControllerFace/StatusLeitor]");
                new DriverFaceBrimeno.Utils().LogInfo("Status não informado por causa de exceção gerada");

            }
        }

        /// <summary>
        /// Returns the pendency of the first DeviceStatus entry whose managerDeviceId matches the
        /// device.
        /// </summary>
        private int GetPendencyID(DriverFaceBrimeno.Entity.Pendencys.ReceivedPendencys listPendency, int idDevice)
        {
            return listPendency.DeviceStatus.FirstOrDefault(p => p.managerDeviceId == idDevice).pendencyId;
        }

        /// <summary>
        /// Registers one person on a reader. It needs a badge reader, a card matching its
        /// technology and a non-empty card number. It stores the person and command, finalizes the
        /// pendency as succeeded, then appends and runs that card's commands. A failed person
        /// insert also finalizes as succeeded; a missing badge reader or unknown reader only logs
        /// and leaves the pendency open.
        /// </summary>
        public async void RegistraUsuario(object sender, DriverFaceBrimeno.Events.NotificarRegistroUsuario e)
        {
            try
            {
                LeitorFacial leitorFacial = GetInstance().Leitores.FirstOrDefault(a => a.Id == e.IdDevice);

                if (leitorFacial != null)
                {
                    DriverFaceBrimeno.Entity.Reader leitoraDeCracha = comunicacaoLeitor.BuscarLeitoraCracha(leitorFacial);
                    if (leitoraDeCracha != null)
                    {
                        // Sets e.Person.card to the matching card, which the checks and command
                        // generation below use.
                        bool cartaoAceito = BuscarCartaoTecnologia(e.Person, leitoraDeCracha);


                        if (cartaoAceito)
                        {
                            if (e.Person.card != null && e.Person.card.cardNumber.Length > 0)
                            {
                                if (new DriverFaceBrimenoSqlite().RegistraPessoa(e.IdDevice, e.Person))
                                {
                                    if (new DriverFaceBrimenoSqlite().InserirComando(leitorFacial, e.Person, (int)Provedor.Constantes.TipoManutencao.EnviarFaces, SaidaWiegand26(leitorFacial)))
                                    {
                                        new DriverFaceBrimeno.Utils().LogInfo($"Usuário registrado com sucesso > [id: {e.Person.personId} - cartão: {e.Person.card.cardNumber}] - '{e.Person.name}'", leitorFacial.Id.ToString());

                                        if (e.PendencyId > 0)
                                        {
                                            // The pendency is finalized before the commands are
                                            // generated and sent, so a later send failure is not
                                            // reported on it.
                                            manager.FinalizePendency(e.PendencyId, true);
                                        }

                                        // Commands are appended whether or not the queue was
                                        // empty, filtered to this person's card.
                                        leitorFacial.lstComandosCadastro.AddRange(await comunicacaoLeitor.GerarComandosCadastro(new DriverFaceService.DA.DriverFaceBrimenoSqlite().ListarComandosCadastros(e.IdDevice, Convert.ToInt64(e.Person.card.cardNumber))));
                                        comunicacaoLeitor.ExecutarComando(leitorFacial);
                                    }
                                    else
                                    {
                                        new DriverFaceBrimeno.Utils().LogInfo($"Erro ao tentar registrar a seguinte pessoa > [id: {e.Person.personId} - cartão: {e.Person.card.cardNumber}] - '{e.Person.name}'");

                                        if (e.PendencyId > 0)
                                        {
                                            manager.FinalizePendency(e.PendencyId, false);
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed person insert still finalizes the pendency as
                                    // succeeded.
                                    manager.FinalizePendency(e.PendencyId, true);
                                }
                            }
                            else
                            {
                                manager.FinalizePendency(e.PendencyId, false);
                            }
                        }
                        else
                        {
                            manager.FinalizePendency(e.PendencyId, false);
                        }
                    }
                    else
                    {
                        new DriverFaceBrimeno.Utils().LogInfo($"Dispositivo cadastrado com erro, Código do dispositivo {e.IdDevice} não possuí leitora de crachá. Pendecia {e.PendencyId} não executada", ComunicacaoLeitor.LEITOR_VAZIO);
                    }
                }
                else
                {
                    new DriverFaceBrimeno.Utils().LogInfo($"Leitor facial não cadastrado corretamente, Código do dispositivo {e.IdDevice} não encontrado. Pendecia {e.PendencyId} não executada", ComunicacaoLeitor.LEITOR_VAZIO);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar cadastrar os usuários. [DriverFace/Servico/OnlineControllerFace/RegistraUsuarios]");
                new DriverFaceBrimeno.Utils().LogInfo($"Usuários não cadastrados por causa de exceção gerada", ComunicacaoLeitor.LEITOR_VAZIO);

                if (e.PendencyId > 0)
                {
                    manager.FinalizePendency(e.PendencyId, false);
                }

            }
        }

        /// <summary>
        /// Looks the person up in the local database by id; if a card number is stored, a deletion
        /// for that card is queued and execution started.
        /// </summary>
        private void RemoverPessoaExistenteBase(DriverFaceBrimeno.Entity.Person person, LeitorFacial leitorFacial)
        {
            DriverFaceBrimeno.Entity.Person pessoaBase = new DriverFaceBrimenoSqlite().ConsultarUsuario(person.personId, "");
            if (pessoaBase != null && pessoaBase.card != null && !string.IsNullOrEmpty(pessoaBase.card.cardNumber))
            {
                leitorFacial.lstComandosCadastro.Add(CriaComandoExclusao(pessoaBase));
                comunicacaoLeitor.ExecutarComando(leitorFacial);
            }
        }

        /// <summary>
        /// Checks every card and keeps the last one whose technology equals the reader's in
        /// person.card. With cards A (tech 1), B (tech 2) and C (tech 1) and a reader of tech 1,
        /// person.card becomes C and the result is true.
        /// </summary>
        private bool BuscarCartaoTecnologia(DriverFaceBrimeno.Entity.Person person, DriverFaceBrimeno.Entity.Reader leitora)
        {
            bool retorno = false;

            foreach (DriverFaceBrimeno.Entity.Card card in person.cardList)
            {
                if (leitora.ReaderTechnology == card.cardTechnology)
                {
                    person.card = card;
                    retorno = true;
                }
            }

            return retorno;
        }



        /// <summary>
        /// Adds or replaces a person's card with photo data on a reader. The stored record is
        /// looked up by person id before anything else; its old card is queued for deletion first,
        /// then the person is stored with the card number from the event and that card's commands
        /// are queued and run. A failed person insert, a missing badge reader or an unknown reader
        /// leaves the pendency open; a null person or a technology mismatch fails it.
        /// </summary>
        public async void IncluiUsuarioFoto(object sender, DriverFaceBrimeno.Events.NotificarIncluirUsuarioFoto e)
        {
            try
            {
                DriverFaceBrimeno.Utils util = new DriverFaceBrimeno.Utils();
                if (e.Person != null)
                {
                    // Looked up by id only, not by device, so a card stored for this person
                    // through any reader is found.
                    DriverFaceBrimeno.Entity.Person pessoaBase = new DriverFaceBrimenoSqlite().ConsultarUsuario(e.Person.personId, "");               

                    LeitorFacial leitorFacial = GetInstance().Leitores.FirstOrDefault(a => a.Id == e.IdDevice);


                    if (leitorFacial != null)
                    {
                        DriverFaceBrimeno.Entity.Reader leitoraDeCracha = comunicacaoLeitor.BuscarLeitoraCracha(leitorFacial);
                        if (leitoraDeCracha != null)
                        {
                            

                            if (leitoraDeCracha.ReaderTechnology == e.Person.card.cardTechnology)
                            {
                                // Caso esse cartão já esteja cadastrado para outra pessoa em outro leitor, remover esse cartão do outro leitor
                                if (pessoaBase != null && pessoaBase.card != null && !string.IsNullOrEmpty(pessoaBase.card.cardNumber)) 
                                {
                                    // The deletion is added before the new card's commands are
                                    // appended below, so it sits ahead of them in the queue.
                                    leitorFacial.lstComandosCadastro.Add(CriaComandoExclusao(pessoaBase));
                                    comunicacaoLeitor.ExecutarComando(leitorFacial);
                                }

                                if (e.Person.card == null)
                                {
                                    e.Person.card = new DriverFaceBrimeno.Entity.Card();
                                }

                                // The card number from the event replaces whatever number the
                                // person arrived with.
                                e.Person.card.cardNumber = e.CardNumber;

                                // An empty name is filled from the stored record when one exists.
                                if (string.IsNullOrEmpty(e.Person.name) && pessoaBase != null)
                                {
                                    e.Person.name = pessoaBase.name;
                                }

                                if (Sistema.RegistraPessoa(e.IdDevice, e.Person))
                                {
                                    if (Sistema.InserirComando(leitorFacial, e.Person, (int)Provedor.Constantes.TipoManutencao.EnviarFaces, SaidaWiegand26(leitorFacial)))
                                    {
                                        // Commands are appended whether or not the queue was
                                        // empty, filtered to the new card.
                                        leitorFacial.lstComandosCadastro.AddRange(await comunicacaoLeitor.GerarComandosCadastro(new DriverFaceService.DA.DriverFaceBrimenoSqlite().ListarComandosCadastros(e.IdDevice, Convert.ToInt64(e.Person.card.cardNumber))));
                                        comunicacaoLeitor.ExecutarComando(leitorFacial);

                                        util.LogInfo($"Usuário registrado com sucesso > [id: {e.Person.personId} - Cartão: {e.Person.card.cardNumber}] {e.Person.name}");

                                        manager.FinalizePendency(e.PendencyId, true);
                                    }
                                    else
                                    {
                                        util.LogInfo($"Erro ao tentar registrar a seguinte pessoa > [id: {e.Person.personId}] {e.Person.name}");
                                        manager.FinalizePendency(e.PendencyId, false);
                                    }
                                }
                            }
                            else
                            {
                                manager.FinalizePendency(e.PendencyId, false);
                            }
                        }
                        else
                        {
                            util.LogInfo($"Leitor facial não cadastrado corretamente - Cadastre uma leitora de crachá, Código do dispositivo {e.IdDevice} não encontrado. Pendecia {e.PendencyId} não executada", ComunicacaoLeitor.LEITOR_VAZIO);
                        }
                    }
                    else
                    {
                        util.LogInfo($"Leitor facial não cadastrado corretamente, Código do dispositivo {e.IdDevice} não encontrado. Pendecia {e.PendencyId} não executada", ComunicacaoLeitor.LEITOR_VAZIO);
                    }
                }
                else
                {
                    manager.FinalizePendency(e.PendencyId, false);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao cadastrar o cartão [{e.CardNumber}] para o usuário [id: {e.Person.personId} - '{e.Person.name}']. [DriverFace/Servico/OnlineControllerFace/IncluiCartao]");
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao cadastrar o cartão [{e.CardNumber}] para o usuário [id: {e.Person.personId} - '{e.Person.name}'].", ComunicacaoLeitor.LEITOR_VAZIO);
                manager.FinalizePendency(e.PendencyId, false);
            }
        }

        /// <summary>
        /// The deletion is keyed by the card number as Int64; a non-numeric card number throws to
        /// the caller.
        /// </summary>
        private DriverFaceService.Facial.Comando.Comandos CriaComandoExclusao(DriverFaceBrimeno.Entity.Person person)
        {
            DriverFaceService.Facial.Comando.Comandos comando = new DriverFaceService.Facial.Comando.ExcluirUsuario();
            comando = comando.MontarComando<DriverFaceService.Facial.Comando.ExcluirUsuario>(Convert.ToInt64(person.card.cardNumber));
            return comando;
        }

        /// <summary>
        /// Admin is true when the reader's admin user equals the person's card number; TemFoto is
        /// true when photoUrl is neither null nor empty.
        /// </summary>
        private DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro PrepareDriverFacialCadastro(LeitorFacial leitorFacial, DriverFaceBrimeno.Entity.Person person, bool validar)
        {
            DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro cadastro = new DriverFaceService.Facial.BI.Entidade.DriverFaceCadastro();
            cadastro.IdLeitorFacial = leitorFacial.Id;
            cadastro.Id = person.personId;
            cadastro.Admin = leitorFacial.UsuarioAdmin == person.card.cardNumber;
            cadastro.Cartao = person.card.cardNumber;
            cadastro.Nome = person.name;
            cadastro.TemFoto = person.photoUrl != null && !person.photoUrl.Equals("");
            return cadastro;
        }

        /// <summary>
        /// Sends reader and server configuration to a reader with an open socket and
        /// DispositivoIntegrado set. Defaults are offline validation with 1 and no door sensor,
        /// plus card reading (2, 0, 1). Extensible properties, when present, change the device
        /// type, Wiegand format and output, and card format. The reader configuration is sent
        /// before the server one.
        /// </summary>
        public void ConfigurarEquipamento(LeitorFacial leitor)
        {
            try
            {
                if (leitor.Cliente != null && leitor.Cliente.State == WebSocketSharp.WebSocketState.Open && leitor.DispositivoIntegrado != null)
                {
                    var servidorValida = new DriverFaceService.Facial.Comando.ServidorValida((int)Extensiveis.ServidorValida.OFFLINE, 1, (int)Extensiveis.TipoSensor.Sem_Sensor_Porta);
                    var configLeitor = new DriverFaceService.Facial.Comando.ConfiguracaoLeituraCartao(2, 0, 1);
                    var propriedades = leitor?.DispositivoIntegrado?.extensibleConfiguration?.extensiblePropertyList;

                    // With no properties the defaults are sent unchanged.
                    if (propriedades != null && propriedades.Count > 0)
                    {
                        // Besides possibly replacing servidorValida, this sets TipoEquipamento,
                        // which the emergency handler reads later.
                        ConfiguraCatracaEasy(ref servidorValida, leitor);
                        FormatoWiegand(configLeitor, propriedades);
                        SaidaWiegand(configLeitor, propriedades);
                        FormatoCartao(configLeitor, propriedades);
                    }

                    leitor.Cliente.EnviarConfiguracoesLeitor(configLeitor);
                    leitor.Cliente.EnviarConfiguracoesServidor(servidorValida);
                }
            }
            catch (Exception ex)
            {
                Utils.Erro(ex);
            }
        }

        /// <summary>
        /// Reads TIPO_SENSOR: 1 or 2 is returned and marks the reader as controlling its door
        /// sensor; any other number returns 0. A missing property or non-numeric value throws, is
        /// logged, and also returns 0. ControlaSensorPorta is never set back to false here.
        /// </summary>
        private int BuscarTipoSensor(LeitorFacial leitor)
        {
            // 0 - Normalmente Aberto (NA)
            // 1 - Normalmente Fechado (NF)

            try
            {
                var propriedadeSensor = leitor?.DispositivoIntegrado?.extensibleConfiguration?.extensiblePropertyList.Find(a => a.key.ToUpper().Equals("TIPO_SENSOR"));

                int sensor = int.Parse(propriedadeSensor.value);

                if (sensor > 0 && sensor <= 2)
                {
                    leitor.ControlaSensorPorta = true;
                    return sensor;
                }

            }
            catch (Exception ex)
            {
                Utils.Erro("Erro ao BuscarSensorLeitor" + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// A FORMATO_CARTAO value that fails to convert is ignored, leaving the card format already
        /// in configLeitor.
        /// </summary>
        private void FormatoCartao(DriverFaceService.Facial.Comando.ConfiguracaoLeituraCartao configLeitor, List<DriverFaceBrimeno.Entity.ExtensibleProperty> propriedades)
        {
            try
            {
                var formatoCartao = propriedades.Find(a => a.key.ToUpper().Equals("FORMATO_CARTAO"));

                if (formatoCartao != null)
                {
                    configLeitor.cardformat = Convert.ToInt32(formatoCartao.value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// TEMPO_PORTA is used only from 1 to 99: "10" gives 10, while "0", "150", a missing
        /// property or a non-numeric value give 5, and a non-numeric value is also logged.
        /// </summary>
        private int TempoPorta(List<DriverFaceBrimeno.Entity.ExtensibleProperty> propriedades)
        {
            try
            {
                var propriedadeTempo = propriedades.Find(a => a.key.ToUpper().Equals("TEMPO_PORTA"));


                if (propriedadeTempo != null)
                {
                    var tempo = Convert.ToInt32(propriedadeTempo.value);

                    if (tempo > 0 && tempo <= 99)
                    {
                        return tempo;
                    }
                }
            }
            catch
            {
                Utils.Erro("Tempo de abertura da porta configurado incorretamente");
            }

            return 5;
        }

        /// <summary>
        /// A SAIDA_WIEGAND value that fails to convert is ignored, leaving the output already in
        /// configLeitor.
        /// </summary>
        private static void SaidaWiegand(DriverFaceService.Facial.Comando.ConfiguracaoLeituraCartao configLeitor, List<DriverFaceBrimeno.Entity.ExtensibleProperty> propriedades)
        {
            try
            {
                var wgOutput = propriedades.Find(a => a.key.ToUpper().Equals("SAIDA_WIEGAND"));

                if (wgOutput != null)
                {
                    configLeitor.wgoutput = Convert.ToInt32(wgOutput.value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True when SAIDA_WIEGAND is a nonzero number; false when it is 0, missing or non-numeric,
        /// or when the reader has no device or properties, since those errors are caught.
        /// </summary>
        private bool SaidaWiegand26(LeitorFacial leitor)
        {
            try
            {
                var wgOutput = leitor.DispositivoIntegrado.extensibleConfiguration.extensiblePropertyList.Find(a => a.key.ToUpper().Equals("SAIDA_WIEGAND"));

                if (wgOutput != null)
                {
                    return (Convert.ToInt32(wgOutput.value) != 0);
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// A FORMATO_WIEGAND value that fails to convert is ignored, leaving the format already in
        /// configLeitor.
        /// </summary>
        private static void FormatoWiegand(DriverFaceService.Facial.Comando.ConfiguracaoLeituraCartao configLeitor, List<DriverFaceBrimeno.Entity.ExtensibleProperty> propriedades)
        {
            try
            {
                var wgFormat = propriedades.Find(a => a.key.ToUpper().Equals("FORMATO_WIEGAND"));

                if (wgFormat != null)
                {
                    configLeitor.wgformat = Convert.ToInt32(wgFormat.value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches TIPO as text against the enum numbers. Catraca_Easy switches to online-offline
        /// validation with 1 and no door sensor. Porta switches to online-offline with TempoPorta
        /// and BuscarTipoSensor. Any other value keeps both the caller's setting and the reader's
        /// TipoEquipamento.
        /// </summary>
        private void ConfiguraCatracaEasy(ref DriverFaceService.Facial.Comando.ServidorValida cmdServerValida, LeitorFacial leitor)
        {
            var propriedades = leitor?.DispositivoIntegrado?.extensibleConfiguration?.extensiblePropertyList;

            var propriedadeTipo = propriedades?.Find(a => a.key.ToUpper().Equals("TIPO"));

            if (propriedadeTipo != null)
            {
                if (propriedadeTipo.value.Equals(((int)DriverFaceService.Servico.BI.Entidade.Extensiveis.Tipo.Catraca_Easy).ToString()))
                {
                    leitor.TipoEquipamento = DriverFaceService.Servico.BI.Entidade.Extensiveis.Tipo.Catraca_Easy;
                    cmdServerValida = new DriverFaceService.Facial.Comando.ServidorValida((int)Extensiveis.ServidorValida.ONLINEOFFLINE, 1, (int)Extensiveis.TipoSensor.Sem_Sensor_Porta);
                }
                else if (propriedadeTipo.value.Equals(((int)DriverFaceService.Servico.BI.Entidade.Extensiveis.Tipo.Porta).ToString()))
                {
                    leitor.TipoEquipamento = DriverFaceService.Servico.BI.Entidade.Extensiveis.Tipo.Porta;

                    cmdServerValida = new DriverFaceService.Facial.Comando.ServidorValida((int)Extensiveis.ServidorValida.ONLINEOFFLINE, TempoPorta(propriedades), BuscarTipoSensor(leitor));
                }
            }
        }

        /// <summary>
        /// The registry is read again first, so the database location comes from the current
        /// registry values.
        /// </summary>
        internal bool ValidacoesIniciais()
        {
            return CarregarInformacoesBanco(CarregarRegistro());
        }

        /// <summary>
        /// Writes through Regedit, so the field used by the rest of startup is replaced as well.
        /// </summary>
        private RegistroDriverFace.RegistroConf CarregarRegistro()
        {
            Regedit = RegistroDriverFace.AcessaRegistro.VerificaRegistro("Brimeno");

            return Regedit;
        }

        /// <summary>
        /// Each call reads the readers again; both startup and the periodic refresh use it.
        /// </summary>
        public List<LeitorFacial> CarregaLeitores()
        {
            return new DriverFaceService.Servico.BI.Dominio.AcoesProcessos().Leitores();
        }

        /// <summary>
        /// Readers are equal when their Ip strings are equal, whatever their Id; a null Ip makes
        /// GetHashCode throw.
        /// </summary>
        public class leitoresComparer : IEqualityComparer<LeitorFacial>
        {
            public bool Equals(LeitorFacial x, LeitorFacial y)
            {
            return x.Ip == y.Ip;            
            }

            public int GetHashCode(LeitorFacial obj)
            {
            return obj.Ip.GetHashCode();
            }
        }

        /// <summary>
        /// Builds the connection for the local database file under the installation folder, creates
        /// Sistema and initializes the ConexaoDao singleton. A null registry returns false. A
        /// SqlException is rethrown, reaching the catch in IniciarMaquina, which exits; a missing
        /// file or any other error returns false.
        /// </summary>
        private bool CarregarInformacoesBanco(RegistroDriverFace.RegistroConf registro)
        {
            try
            {
                if (registro == null)
                {
                    Utils.Erro(new Exception("Registro não identificado"));
                    return false;
                }
                Provedor.Entidade.Conexao conexao = new Provedor.Entidade.Conexao();
                // Path.Combine gives CaminhoInstalacao/DB/DriverFaceBrimeno.db with the platform's
                // separator.
                conexao.NomeBanco = Path.Combine(registro.CaminhoInstalacao, "DB", "DriverFaceBrimeno.db");
                conexao.Usuario = "";
                conexao.Senha = "";
                conexao.TipoBanco = 1;

                Sistema = new DriverFaceBrimenoSqlite();
                // Must run before MaquinaOnline, which calls ConexaoDao.GetInstance() without a
                // connection to check ConexaoAtiva.
                ConexaoDao.GetInstance(conexao);

                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                Utils.Erro(e);
                throw;
            }
            catch (FileNotFoundException e)
            {
                Utils.Erro(e);
                return false;
            }
            catch (Exception e)
            {
                Utils.Erro(e);
                return false;
            }
        }
    }
}
