// Stand-in for one face reader. It is not a reader: a WebSocket client that dials the driver from
// 127.0.0.1, registers with reg, keeps the clock the driver sets and the users it sends in memory,
// answers the driver's commands the way the driver's reply handlers read them, sends sendlog
// records for cards and door events stamped with its clock, and prints all it receives.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace LeitorStub
{
    public sealed class Leitor
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly SemaphoreSlim envio = new SemaphoreSlim(1, 1);
        private readonly List<JsonObject> recebidos = new();
        private readonly List<JsonObject> registros = new();
        private TimeSpan ajusteRelogio = TimeSpan.Zero;
        private int logIndex;
        private int proximoLote;

        public string Serial { get; }

        /// <summary>
        /// The users the driver sent, by enrollid.
        /// </summary>
        public Dictionary<long, JsonObject> Usuarios { get; } = new();

        /// <summary>
        /// When set, its answer to a command replaces the stand-in's own (null keeps the own).
        /// </summary>
        public Func<JsonObject, JsonObject?>? Resposta { get; set; }

        public DateTime Relogio => DateTime.Now + ajusteRelogio;

        /// <summary>
        /// The logindex of the last sendlog.
        /// </summary>
        public int LogIndex => logIndex;

        private Leitor(string serial)
        {
            Serial = serial;
        }

        public static async Task<Leitor> Conectar(int porta, string serial)
        {
            var leitor = new Leitor(serial);
            await leitor.socket.ConnectAsync(new Uri($"ws://127.0.0.1:{porta}/pub/chat"), CancellationToken.None);
            _ = Task.Run(leitor.Receber);
            // websocket-sharp's server fails (PlatformNotSupportedException off .NET Framework) on
            // a message that arrives before it has finished opening the session, so reg waits.
            await Task.Delay(500);
            await leitor.Enviar(new JsonObject
            {
                ["cmd"] = "reg",
                ["sn"] = serial,
                ["devinfo"] = new JsonObject { ["useduser"] = 0, ["usedface"] = 0, ["usersize"] = 3000, ["facesize"] = 3000, ["firmware"] = "stub-1.0" },
            });
            return leitor;
        }

        /// <summary>
        /// The messages received so far, oldest first.
        /// </summary>
        public List<JsonObject> Recebidos
        {
            get { lock (recebidos) return recebidos.ToList(); }
        }

        /// <summary>
        /// Stores a record, as if logged earlier, for getalllog to return.
        /// </summary>
        public void GuardarRegistro(long enrollid, DateTime hora)
        {
            lock (registros)
                registros.Add(new JsonObject { ["enrollid"] = enrollid, ["time"] = hora.ToString("yyyy-MM-dd HH:mm:ss"), ["event"] = 0 });
        }

        public Task EnviarCartao(long cartao, int segundosAtras = 0) => EnviarLog(cartao, 0, segundosAtras);

        public Task EnviarPorta(int evento) => EnviarLog(0, evento, 0);

        /// <summary>
        /// Sends the record and keeps it among those getalllog returns.
        /// </summary>
        private Task EnviarLog(long cartao, int evento, int segundosAtras)
        {
            var registro = new JsonObject
            {
                ["enrollid"] = cartao,
                ["time"] = Relogio.AddSeconds(-segundosAtras).ToString("yyyy-MM-dd HH:mm:ss"),
                ["mode"] = cartao == 0 ? 0 : 4,
                ["inout"] = 0,
                ["event"] = evento,
            };
            lock (registros)
                registros.Add(registro);
            return Enviar(new JsonObject
            {
                ["cmd"] = "sendlog",
                ["sn"] = Serial,
                ["count"] = 1,
                ["logindex"] = ++logIndex,
                ["record"] = new JsonArray(registro.DeepClone()),
            });
        }

        public async Task Fechar()
        {
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }

        /// <summary>
        /// Sends a message as the reader would, such as a user enrolled at the reader.
        /// </summary>
        public async Task Enviar(JsonObject mensagem)
        {
            var texto = mensagem.ToJsonString();
            await envio.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(texto), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                envio.Release();
            }
        }

        private async Task Receber()
        {
            var buffer = new byte[1 << 16];
            var mensagem = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var resultado = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (resultado.MessageType == WebSocketMessageType.Close)
                        break;
                    mensagem.Write(buffer, 0, resultado.Count);
                    if (!resultado.EndOfMessage)
                        continue;
                    var texto = Encoding.UTF8.GetString(mensagem.ToArray());
                    mensagem.SetLength(0);
                    Console.WriteLine($"<- {(texto.Length > 300 ? texto[..300] + "..." : texto)}");
                    var json = JsonNode.Parse(texto)!.AsObject();
                    var resposta = json["cmd"] != null ? (Resposta?.Invoke(json) ?? Responder(json)) : null;
                    lock (recebidos) recebidos.Add(json);
                    if (resposta != null)
                        await Enviar(resposta);
                }
            }
            catch (WebSocketException)
            {
            }
            Console.WriteLine("Conexão com o driver encerrada");
        }

        /// <summary>
        /// The reply a reader gives to each command of the driver.
        /// </summary>
        private JsonObject Responder(JsonObject comando)
        {
            var cmd = (string)comando["cmd"]!;
            var resposta = new JsonObject { ["ret"] = cmd, ["result"] = true, ["sn"] = Serial };
            switch (cmd)
            {
                case "settime":
                    ajusteRelogio = DateTime.ParseExact((string)comando["cloudtime"]!, "yyyy-MM-dd HH:mm:ss", null) - DateTime.Now;
                    break;
                case "setuserinfo":
                    var id = (long)comando["enrollid"]!;
                    lock (Usuarios) Usuarios[id] = comando;
                    resposta["enrollid"] = id;
                    resposta["backupnum"] = comando["backupnum"]!.DeepClone();
                    break;
                case "deleteuser":
                    lock (Usuarios) Usuarios.Remove((long)comando["enrollid"]!);
                    resposta["enrollid"] = comando["enrollid"]!.DeepClone();
                    resposta["backupnum"] = comando["backupnum"]!.DeepClone();
                    break;
                case "cleanuser":
                    lock (Usuarios) Usuarios.Clear();
                    break;
                case "getuserlist":
                    lock (Usuarios)
                        resposta["record"] = new JsonArray(Usuarios.Values.Select(u => (JsonNode)new JsonObject
                        {
                            ["enrollid"] = u["enrollid"]!.DeepClone(),
                            ["admin"] = u["admin"]!.ToString(),
                            ["backupnum"] = u["backupnum"]!.DeepClone(),
                        }).ToArray());
                    break;
                case "getuserinfo":
                    JsonObject? usuario;
                    lock (Usuarios) Usuarios.TryGetValue((long)comando["enrollid"]!, out usuario);
                    resposta["result"] = usuario != null;
                    resposta["enrollid"] = comando["enrollid"]!.DeepClone();
                    resposta["backupnum"] = comando["backupnum"]!.DeepClone();
                    resposta["name"] = usuario?["name"]?.DeepClone();
                    resposta["admin"] = usuario?["admin"]?.DeepClone() ?? 0;
                    if ((int)comando["backupnum"]! == 50)
                        resposta["record"] = usuario?["record"]?.DeepClone();
                    break;
                case "getdevcap":
                    lock (Usuarios)
                    {
                        resposta["useduser"] = Usuarios.Count;
                        resposta["usedface"] = Usuarios.Values.Count(u => (int)u["backupnum"]! == 50);
                    }
                    resposta["usersize"] = 3000;
                    resposta["facesize"] = 3000;
                    break;
                case "getalllog":
                    resposta["record"] = Lote(comando);
                    break;
            }
            return resposta;
        }

        /// <summary>
        /// getalllog with stn true starts a query (from and to as dates or as record numbers);
        /// each later getalllog returns the next batch of up to 10, and an empty one at the end.
        /// </summary>
        private JsonArray Lote(JsonObject comando)
        {
            lock (registros)
            {
                if ((bool)comando["stn"]!)
                    proximoLote = 0;
                var selecionados = registros.Where((r, i) => Dentro(comando, r, i + 1)).ToList();
                var lote = selecionados.Skip(proximoLote).Take(10).Select(r => (JsonNode)r.DeepClone()).ToArray();
                proximoLote += lote.Length;
                return new JsonArray(lote);
            }
        }

        private JsonObject? consulta;

        private bool Dentro(JsonObject comando, JsonObject registro, int numero)
        {
            if ((bool)comando["stn"]!)
                consulta = comando;
            var de = consulta?["from"];
            var ate = consulta?["to"];
            if (de == null || ate == null)
                return true;
            if (de.GetValueKind() == System.Text.Json.JsonValueKind.Number)
                return numero >= (int)de && numero <= (int)ate;
            var dia = ((string)registro["time"]!)[..10];
            return string.CompareOrdinal(dia, (string)de!) >= 0 && string.CompareOrdinal(dia, (string)ate!) <= 0;
        }
    }
}
