/*
 * Reads the registry settings at construction, then Main builds the HTTP client and the pendency
 * services, loads the driver and its devices, announces the devices through createEvent and opens
 * the WebSocket. Every pendency notice from the socket, and NotifyStatusDevice when asked, goes to
 * ProcessarPendencia, which fetches the device's pendencies and lets each service, then three
 * leftover lists, raise events on the shared createEvent. The remaining public methods forward
 * what readers report to the platform through comHTTP; most block on the request, while
 * SolicitarAcesso, BuscarDispositivoSenior and RequestPersonID return the task. comHTTP is
 * assigned only in Main, so Main must run before any of these calls.
 */
using DriverFaceBrimeno.Entity;
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;
using DriverFaceBrimeno.Record;
using DriverFaceBrimeno.Service;
using DriverFaceBrimeno.Service.Pendencias;

namespace DriverFaceBrimeno.Controller
{
    /// <summary>
    /// The driver's link to the platform: loads the driver and its devices, listens for pendency
    /// notices and hands every pendency to the services, and posts what the readers report.
    /// The first instance built is the one GetInstance returns.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Set by the first constructor to run; when GetInstance finds it null, the Manager it
        /// builds stores itself here, so later calls return that one.
        /// </summary>
        private static Manager? instancia;
        /// <summary>
        /// Static, so pendency batches are processed one at a time across every Manager instance
        /// and every calling thread.
        /// </summary>
        private static readonly object travaPendencias = new object();

        /// <summary>
        /// Read once by the constructor; Main hands it to CommunicationHTTP and takes the socket
        /// URL and driver key from it.
        /// </summary>
        public WindowsRecord regs;
        /// <summary>
        /// The single event hub handed to every pendency service; the driver's work arrives through
        /// its subscribers.
        /// </summary>
        public CriarEventos createEvent = new CriarEventos();
        /// <summary>
        /// Stays null until Main has loaded the driver and the devices.
        /// </summary>
        public WebSocketSeniorService? wsSenior;
        public Driver? DriverConectado;
        /// <summary>
        /// Written only by VerificationGmt; it holds 0 until that runs or when the area is unknown.
        /// </summary>
        public int gmtDevice;

        /// <summary>
        /// Null until Main runs; every forwarding method below dereferences it.
        /// </summary>
        private CommunicationHTTP comHTTP;
        /// <summary>
        /// Empty until Main fills it, so a pendency processed earlier reaches no service.
        /// </summary>
        private List<IPendenciaServices> servicos = new List<IPendenciaServices>();

        public Manager()
        {
            // Registered before the settings are read, so the log lines written meanwhile find
            // this instance instead of building another.
            instancia ??= this;
            regs = new LoadRecord().Record("");
        }

        public static Manager GetInstance()
        {
            return instancia ?? new Manager();
        }

        /// <summary>
        /// async void: returns at the first request, so the caller subscribes to createEvent
        /// before the device list is handed on.
        /// </summary>
        public async void Main(int projeto)
        {
            // Any failure while starting is logged here; Main is async void, so no exception
            // reaches the caller.
            try
            {
                comHTTP = new CommunicationHTTP(regs);
                // ProcessarPendencia calls Execute on these in this order, once per batch.
                servicos = new List<IPendenciaServices>
                {
                    new DeviceStatusServices(createEvent),
                    new DeviceServices(comHTTP, createEvent),
                    new IncludePhotoServices(createEvent, comHTTP),
                    new ExcludePhotoService(createEvent),
                    new DeviceDateTimeServices(comHTTP, createEvent),
                    new ExcludeCardServices(createEvent),
                    new IncludeCardServices(comHTTP, createEvent),
                    new BlockDeviceService(createEvent),
                    new DeviceEmergencia(createEvent),
                    new DesativarEmergencia(createEvent),
                    new DataMartUpdatedService(comHTTP, createEvent),
                    new CollectEventService(createEvent),
                };

                DriverConectado = await comHTTP.RequestDriver();
                // A null device list becomes an empty one, so RegisterDevices always receives a
                // list.
                List<Device> dispositivos = await comHTTP.ListDevice() ?? new List<Device>();
                createEvent.RegisterDevices(dispositivos);

                wsSenior = new WebSocketSeniorService();
                wsSenior.EventPendency += (sender, e) =>
                {
                    // A notice without a pendency payload is dropped.
                    if (e.Pendency != null)
                        ProcessarPendencia(e.Pendency.DeviceId, e.Pendency.PendencyType);
                };
                wsSenior.EventNotificarEquipamentosOnline += (sender, e) => createEvent.NotificarEquipamentosOnline();
                wsSenior.Start(regs.UrlWebSocket, regs.DriverKey);
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao iniciar a comunicação com a Senior. [Manager/Main]");
            }
        }

        /// <summary>
        /// Fetches the device's pendencies and runs every service on them, then the lists that no
        /// service takes: the photo list, the allow-card list and the unblocks.
        /// </summary>
        public void ProcessarPendencia(long dispositivo, string tipo)
        {
            // Callers on other threads wait here until the current batch is finished.
            lock (travaPendencias)
            {
                try
                {
                    // Blocks on the request instead of awaiting it, because C# does not allow
                    // await inside a lock block.
                    ReceivedPendencys? pendencias = comHTTP.RequestPendency(dispositivo).GetAwaiter().GetResult();
                    // A null reply or a batch that reports no pendencies ends the call without
                    // raising anything.
                    if (pendencias == null || !pendencias.GetExistPendencys())
                        return;

                    // Each service receives the whole batch and picks out its own list.
                    foreach (var servico in servicos)
                        servico.Execute(pendencias, dispositivo);

                    // For each device in the list, the full person list is raised first, then its
                    // count; a device with no persons still gets an empty list and a count of 0.
                    foreach (var lista in pendencias.LoadCredentialFacialList)
                    {
                        List<Person> pessoas = comHTTP.RequestAccessPhotos(lista.ManagerDeviceId).GetAwaiter().GetResult() ?? new List<Person>();
                        createEvent.RegisterUsers(lista.ManagerDeviceId, pessoas, lista.PendencyId);
                        createEvent.EnviarSemFoto(lista.ManagerDeviceId, pessoas.Count);
                    }

                    foreach (var lista in pendencias.LoadAllowCardList)
                    {
                        // A null card reply becomes an empty list, so the event always carries a
                        // list.
                        List<AccessCard> cartoes = comHTTP.RequestCard(lista.ManagerDeviceId).GetAwaiter().GetResult() ?? new List<AccessCard>();
                        createEvent.ListaLiberacao(lista.ManagerDeviceId, lista.PendencyId, cartoes);
                    }

                    // Unblocks reuse BlockDevice with block set to false.
                    foreach (var desbloqueio in pendencias.UnblockDevice)
                        createEvent.BlockDevice(desbloqueio.DeviceId, desbloqueio.PendencyId, false);
                }
                catch (Exception ex)
                {
                    // A failure anywhere in the batch skips everything after it; the lock is still
                    // released when the block exits.
                    new Utils().LogError(ex, $"Erro ao processar as pendências do dispositivo [{dispositivo}]. [Manager/ProcessarPendencia]");
                }
            }
        }

        public void EnviarDriverStatus(Driver driver)
        {
            comHTTP.SendDriverStatus(driver.Id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Posts the device online or offline and, when asked, processes its pendencies.
        /// </summary>
        public void NotifyStatusDevice(long idDispositivo, bool status, bool reconexao, bool processarPendencias)
        {
            // The status is posted before pendencies are processed, and the batch is processed
            // with the type "TUDO".
            comHTTP.SendNotify(idDispositivo, status).GetAwaiter().GetResult();
            if (processarPendencias)
                ProcessarPendencia(idDispositivo, "TUDO");
        }

        public void NotificarAcesso(List<NotificarAcesso> acessos)
        {
            comHTTP.NotificarAcesso(acessos).GetAwaiter().GetResult();
        }

        public void FinalizePendency(int pendencyId, bool success)
        {
            // Finalizing a single pendency goes through AbstractPendenciaService with this
            // Manager's client.
            new AbstractPendenciaService().FinalizePendency(comHTTP, pendencyId, success);
        }

        public void FinalizePendency(List<PendencyRemove> pendencias)
        {
            // The whole list is posted in one request as finished without success.
            comHTTP.FinalizarPendenciaSemSucesso(pendencias).GetAwaiter().GetResult();
        }

        public Task<RespostaAcesso?> SolicitarAcesso(int idLeitor, long cartao)
        {
            // The task is returned unawaited, so the caller decides whether to wait for the
            // answer.
            return comHTTP.SolicitarAcesso(new RequisicaoAcesso { DeviceId = idLeitor, CardId = cartao });
        }

        public void NotificarPortaAberta(long idDispositivo, DateTime data, int gmt)
        {
            NotificarEventoPorta(idDispositivo, data, gmt, "DOOR_OPENED");
        }

        public void NotificarPortaArrombada(long idDispositivo, DateTime data, int gmt)
        {
            NotificarEventoPorta(idDispositivo, data, gmt, "DOOR_FORCED");
        }

        private void NotificarEventoPorta(long idDispositivo, DateTime data, int gmt, string tipo)
        {
            // The format writes data's own clock value with a literal Z appended and does not
            // convert it to UTC; the offset travels separately in TimezoneOffset.
            comHTTP.NotificarEvento(new DeviceEvent
            {
                DeviceId = idDispositivo,
                Date = data.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
                TimezoneOffset = gmt,
                EventType = tipo
            }).GetAwaiter().GetResult();
        }

        public Task<Device?> BuscarDispositivoSenior(long idDispositivo)
        {
            return comHTTP.RequestDevice(idDispositivo);
        }

        public Task<PersonInfo?> RequestPersonID(long idDispositivo, int idPessoa)
        {
            return comHTTP.RequestPersonID(idDispositivo, idPessoa);
        }

        public void NotificationDeviceStatus(int pendencyId, int idDispositivo, string numeroSerie, bool status, int maxFaces, int maxUsuarios, string firmware)
        {
            comHTTP.SendNotifyDeviceStatus(pendencyId, idDispositivo, numeroSerie, status, maxFaces, maxUsuarios, firmware).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Leaves in gmtDevice the offset of the area, or 0 when the area is not listed.
        /// </summary>
        public void VerificationGmt(long areaId)
        {
            // Blocks until the area list arrives.
            List<DeviceGmt>? areas = comHTTP.GetGmt().GetAwaiter().GetResult();
            // A null list or an area id not present both leave 0; when the id appears twice, Find
            // takes the first match.
            gmtDevice = areas?.Find(a => a.id == areaId)?.gmt ?? 0;
        }
    }
}
