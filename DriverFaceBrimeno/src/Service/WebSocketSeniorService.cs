/*
 * Keeps a WebSocket open to the Senior server and turns each incoming text message into a Pendency
 * event. Start connects with the driver key in the query string and launches AwaitPendency, which
 * reads one full message, deserializes it, raises EventPendency and then calls itself for the next
 * message. A connection or receive error, unless Stop has marked the service finished, leads to a
 * blocking pause and a new Start on a fresh client, and that reconnect raises
 * EventNotificarEquipamentosOnline. The flags finalizado and reconexao are shared by all these
 * paths and decide whether to retry and whether to notify.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Text;
using CancellationToken = System.Threading.CancellationToken;

namespace DriverFaceBrimeno.Service
{
    public class WebSocketSeniorService
    {
        /// <summary>
        /// Set on the first retry and never cleared, so every later successful Start raises
        /// EventNotificarEquipamentosOnline.
        /// </summary>
        private bool reconexao = false;
        private string urlWebSocket;
        private string driverKey;
        /// <summary>
        /// Set by Stop. While it is true, failed connects and receives are not retried and
        /// AwaitPendency stops reading.
        /// </summary>
        private bool finalizado = false;
        public ClientWebSocket clientWebSocket { get; set; } = new ClientWebSocket();
        public event EventHandler<NotificarPendenciaSenior>? EventPendency;
        public event EventHandler<EventArgs>? EventNotificarEquipamentosOnline;
        private IDictionary<string, object> dictionaryPendencias = new Dictionary<string, object>();

        /// <summary>
        /// Async void: the caller returns at the first await and cannot observe the connection. The
        /// url and key are stored so that AwaitPendency can restart with them.
        /// </summary>
        public async void Start(string UrlWebSocket, string DriverKey)
        {
            try
            {
                this.urlWebSocket = UrlWebSocket;
                this.driverKey = DriverKey;
                clientWebSocket = new ClientWebSocket();
                await clientWebSocket.ConnectAsync(new Uri(UrlWebSocket + "?driver_key=" + DriverKey), CancellationToken.None);
                new Utils().LogInfo("[WEBSOCKET] Comunicação iniciada");
                if (this.reconexao)
                {
                    NotificarEquipamentosOnline();
                }
                // Not awaited; the receive loop runs on its own while Start finishes.
                AwaitPendency();
            }
            catch (Exception ex)
            {
                if (!finalizado)
                {
                    new Utils().LogError(ex, "Erro ao iniciar WebSocket de comunicação com a Senior. [WebSocketSeniorService/Start]");
                    new Utils().LogError("Uma nova conexão tentará ser estabelecida dentro de 10 segundos...");
                    // Blocks the current thread for 10 seconds, then retries by calling Start
                    // again, and repeats until a connect succeeds or Stop is called.
                    Thread.Sleep(10000);
                    this.reconexao = true;
                    Start(UrlWebSocket, DriverKey);
                }
            }
        }

        /// <summary>
        /// Marks the service finished before disposing, so the catch blocks of pending Start and
        /// AwaitPendency calls see finalizado and do not reconnect.
        /// </summary>
        public void Stop()
        {
            this.finalizado = true;
            if (clientWebSocket != null)
            {
                if (clientWebSocket.State == WebSocketState.Open)
                {
                    // Disposing the client is not a close handshake. Start connects a new one.
                    clientWebSocket.Dispose();
                    new Utils().LogInfo("[WEBSOCKET] Comunicação finalizada");
                }
                else
                {
                    clientWebSocket.Dispose();
                    new Utils().LogInfo("[WEBS+OCKET] WebSocket fechado");
                }
            }
        }

        public async void AwaitPendency()
        {
            try
            {
                if (!finalizado)
                {
                    await Task.Run(async () =>
                    {
                        // A message longer than the buffer arrives in several reads, joined up to
                        // EndOfMessage.
                        var buffer = new byte[1024];
                        using var recebido = new MemoryStream();
                        WebSocketReceiveResult result;
                        do
                        {
                            // Waits with no cancellation token; disposal by Stop ends the wait
                            // with an exception that reaches the catch below.
                            result = await clientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            recebido.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);
                        var message = Encoding.UTF8.GetString(recebido.ToArray());
                        new Utils().LogSenior("[PENDÊNCIA RECEBIDA] " + message);
                        // A message that deserializes to null is passed on as is to
                        // NotifyPendency.
                        NotifyPendency(JsonConvert.DeserializeObject<Pendency>(message));
                    });
                    // Starts reading the next message; each call handles exactly one.
                    AwaitPendency();
                }
            }
            catch (Exception ex)
            {
                if (!finalizado)
                {
                    new Utils().LogError(ex, "Erro ao receber nova pendência. [WebSocketSeniorService/AwaitPendency]");
                    new Utils().LogError("[WEBSOCKET] Reiniciando WebSocket...");
                    // Stop disposes the failed client, and Start then builds a new one.
                    this.Stop();
                    // Stop marks the service finished; this restart is not a final stop.
                    this.finalizado = false;
                    // Blocks the thread for 3 seconds before reconnecting.
                    Thread.Sleep(3000);
                    this.reconexao = true;
                    this.Start(this.urlWebSocket, this.driverKey);
                }
            }
        }
        /// <summary>
        /// Sends the text frame ping every 30 seconds for as long as ws reports Open; a failed send
        /// ends the loop by throwing to the awaiting caller.
        /// </summary>
        private async Task ManterAliveAsync(ClientWebSocket ws)
        {
            while (ws.State == WebSocketState.Open)
            {
                await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("ping")), WebSocketMessageType.Text, true, CancellationToken.None);
                await Task.Delay(30000);
            }
        }

        public void NotificarEquipamentosOnline()
        {
            try
            {
                EventArgs args = new EventArgs();
                // With no subscriber the event is null, so Invoke throws NullReferenceException,
                // which the catch only logs.
                this.EventNotificarEquipamentosOnline.Invoke(this, args);
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Não foi possível recenectar os equipamentos no sistema da Senior");
            }
        }

        public void NotifyPendency(Pendency? pendency)
        {
            try
            {
                NotificarPendenciaSenior args = new NotificarPendenciaSenior(pendency);
                // With no subscriber the pendency is dropped after the same logged
                // NullReferenceException.
                this.EventPendency.Invoke(this, args);
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao disparar evento de nova pendência. [WebSocketSeniorService/NotifyPendency]");
            }
        }
    }
}
