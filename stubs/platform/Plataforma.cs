// Stand-in for the cloud access-control platform the driver serves. It is not the platform: it
// serves the driver, the devices, areas, people, cards and photos of its data file, answers access
// requests from that data (a card it knows on the device is valid, any other denied; a person's
// personCheckLevel and currentOwnerLocation, when the data has them, go with the answer), keeps
// pendencies in memory and pushes their notices on the WebSocket the driver holds, and prints
// (and keeps) every POST it receives. Pendencies are added with
//   POST /_pendency {"deviceId": 1, "list": "IncludePhoto", "item": {...}}
// and removed by pendency/success or pendency/update.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace PlataformaStub
{
    public sealed class Plataforma
    {
        /// <summary>
        /// Every list the driver's ReceivedPendencys reads; only those that hold a pendency are
        /// sent, the others are left out of the payload.
        /// </summary>
        public static readonly string[] Listas =
        {
            "DeviceStatus", "Device", "IncludePhoto", "ExcludePhoto", "DeviceDateTime", "ExcludeCard", "IncludeCard",
            "LoadCredentialFacialList", "ResetDevice", "BlockDevice", "UnblockDevice", "SetDeviceEmergency",
            "UnsetDeviceEmergency", "ApolloIncludeCard", "ApolloExcludeCard", "IncludeBiometry", "ExcludeBiometry",
            "LoadHolidayList", "RemoveHolidayList", "ActivateDeviceOutput", "DeactivateDeviceOutput", "DatamartUpdated",
            "PersonLocationUpdated", "collectEvent", "InputStatus", "ManufacturerUpdated", "UpdatePersonREP",
            "LoadAllowCardList", "RemoveAllowCardList", "LoadBiometryList", "RemoveBiometryList", "UpdateFirmware",
        };

        private readonly WebApplication app;
        private readonly JsonObject dados;

        /// <summary>
        /// The data served, as read from the data file; what a caller changes is served from then on.
        /// </summary>
        public JsonObject Dados => dados;
        private readonly string pastaFotos;
        private readonly List<(long Dispositivo, string Lista, JsonObject Item)> pendencias = new();
        private readonly List<WebSocket> sockets = new();
        private readonly List<(string Caminho, string Corpo)> recebidos = new();
        private int proximaPendencia = 1000;

        private Plataforma(int porta, string arquivoDados)
        {
            dados = JsonNode.Parse(File.ReadAllText(arquivoDados))!.AsObject();
            pastaFotos = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(arquivoDados))!, "photos");
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{porta}");
            builder.Logging.ClearProviders();
            app = builder.Build();
            app.UseWebSockets();
            app.Use(async (contexto, proximo) =>
            {
                if (contexto.WebSockets.IsWebSocketRequest)
                    await ManterWebSocket(await contexto.WebSockets.AcceptWebSocketAsync());
                else
                    await proximo(contexto);
            });
            Mapear(porta);
        }

        public static Plataforma Iniciar(int porta, string arquivoDados)
        {
            var plataforma = new Plataforma(porta, arquivoDados);
            plataforma.app.StartAsync().GetAwaiter().GetResult();
            return plataforma;
        }

        public Task Aguardar() => app.WaitForShutdownAsync();

        /// <summary>
        /// The POSTs received so far, path and body, oldest first.
        /// </summary>
        public List<(string Caminho, string Corpo)> Recebidos
        {
            get { lock (recebidos) return recebidos.ToList(); }
        }

        public bool WebSocketConectado
        {
            get { lock (sockets) return sockets.Any(s => s.State == WebSocketState.Open); }
        }

        /// <summary>
        /// Keeps the item under the device and list, gives it a pendencyId when it has none,
        /// pushes the notice and returns the id.
        /// </summary>
        public int AdicionarPendencia(long dispositivo, string lista, JsonObject item)
        {
            int id;
            lock (pendencias)
            {
                if (ChaveId(item) == null)
                    item["pendencyId"] = proximaPendencia++;
                id = Id(item);
                pendencias.Add((dispositivo, lista, item));
            }
            Notificar(new JsonObject { ["DriverId"] = (long)dados["driver"]!["id"]!, ["DeviceId"] = dispositivo, ["PendencyType"] = lista }.ToJsonString());
            return id;
        }

        /// <summary>
        /// The pendencies not yet finalized, as their JSON.
        /// </summary>
        public List<string> Pendentes
        {
            get { lock (pendencias) return pendencias.Select(p => p.Item.ToJsonString()).ToList(); }
        }

        /// <summary>
        /// Drops the driver's WebSocket, as a platform restart would.
        /// </summary>
        public void DerrubarWebSocket()
        {
            lock (sockets)
            {
                foreach (var socket in sockets)
                    socket.Abort();
                sockets.Clear();
            }
        }

        private void Notificar(string aviso)
        {
            Console.WriteLine($"WS -> {aviso}");
            lock (sockets)
            {
                foreach (var socket in sockets.Where(s => s.State == WebSocketState.Open))
                    socket.SendAsync(Encoding.UTF8.GetBytes(aviso), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        private async Task ManterWebSocket(WebSocket socket)
        {
            Console.WriteLine("WS driver conectado");
            lock (sockets) sockets.Add(socket);
            var buffer = new byte[1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var resultado = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (resultado.MessageType == WebSocketMessageType.Close)
                        break;
                }
            }
            catch (WebSocketException)
            {
            }
            lock (sockets) sockets.Remove(socket);
            Console.WriteLine("WS driver desconectado");
        }

        private void Mapear(int porta)
        {
            var baseFotos = $"http://127.0.0.1:{porta}/";

            app.MapGet("/driver", () => Json(dados["driver"]));
            app.MapGet("/device", () => Json(dados["devices"]));
            app.MapGet("/device/{id:long}", (long id) => Json(Dispositivo(id)));
            app.MapGet("/datamart/areacontrol", () => Json(dados["areas"]));
            app.MapGet("/device/access/{id:long}/card", (long id) => Json(new JsonArray(Pessoas().SelectMany(p => Cartoes(p).Select(c => (JsonNode)new JsonObject
            {
                ["OwnerId"] = p["personId"]!.DeepClone(),
                ["CardNumber"] = long.Parse((string)c["cardNumber"]!),
                ["Name"] = p["name"]!.DeepClone(),
                ["CardTechnology"] = c["cardTechnology"]!.DeepClone(),
            })).ToArray())));
            app.MapGet("/device/access/{id:long}/photo", (long id) => Json(new JsonArray(Pessoas().Select(p => (JsonNode)ComFoto(p, baseFotos)).ToArray())));
            app.MapGet("/datamart/person/info", (string? cardNumber, int? personId) =>
            {
                if (personId != null)
                {
                    var pessoa = Pessoas().FirstOrDefault(p => (int)p["personId"]! == personId);
                    return pessoa == null ? Results.NotFound() : Json(new JsonObject { ["cards"] = pessoa["cardList"]!.DeepClone() });
                }
                var dono = PorCartao(cardNumber);
                return dono == null ? Results.NotFound() : Json(ComFoto(dono, baseFotos));
            });
            app.MapGet("/datamart/person/photo", (string? cardNumber) =>
            {
                var dono = PorCartao(cardNumber);
                return dono == null ? Results.NotFound() : Json(ComFoto(dono, baseFotos));
            });
            app.MapGet("/photos/{nome}", (string nome) => Results.File(Path.Combine(pastaFotos, Path.GetFileName(nome)), "image/jpeg"));
            app.MapGet("/pendency", () => Json(Pendencias(null)));
            app.MapGet("/pendency/device/{id:long}", (long id) => Json(Pendencias(id)));

            app.MapPost("/device/accessrequest", async (HttpRequest request) =>
            {
                var pedido = JsonNode.Parse(await Guardar(request))!;
                var leitor = (long)pedido["deviceId"]!;
                var cartao = ((long)pedido["cardId"]!).ToString();
                var dispositivo = Dispositivos().FirstOrDefault(d => d["Reader"]!.AsArray().Any(r => (long)r!["Id"]! == leitor));
                var dono = dispositivo == null ? null : PorCartao(cartao);
                return Json(new JsonObject
                {
                    ["accessType"] = dono != null ? "ACCESS_VALID" : "ACCESS_DENIED",
                    ["personId"] = dono?["personId"]!.DeepClone() ?? 0,
                    ["personCheckLevel"] = dono?["personCheckLevel"]?.DeepClone() ?? false,
                    ["currentOwnerLocation"] = dono?["currentOwnerLocation"]?.DeepClone(),
                });
            });
            app.MapPost("/pendency/success", async (HttpRequest request) => Remover(await Guardar(request)));
            app.MapPost("/pendency/update", async (HttpRequest request) => Remover(await Guardar(request)));
            app.MapPost("/_pendency", async (HttpRequest request) =>
            {
                var pedido = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())!;
                var id = AdicionarPendencia((long)pedido["deviceId"]!, (string)pedido["list"]!, pedido["item"]!.DeepClone().AsObject());
                return Json(new JsonObject { ["pendencyId"] = id });
            });
            app.MapPost("/{**caminho}", async (HttpRequest request) =>
            {
                await Guardar(request);
                return Results.Ok();
            });
        }

        private async Task<string> Guardar(HttpRequest request)
        {
            var corpo = await new StreamReader(request.Body).ReadToEndAsync();
            Console.WriteLine($"POST {request.Path} {corpo}");
            lock (recebidos) recebidos.Add((request.Path.Value!.TrimStart('/'), corpo));
            return corpo;
        }

        private IResult Remover(string corpo)
        {
            var ids = JsonNode.Parse(corpo)!.AsArray().Select(p => (int)p!["pendencyId"]!).ToHashSet();
            lock (pendencias)
                pendencias.RemoveAll(p => ids.Contains(Id(p.Item)));
            return Results.Ok();
        }

        /// <summary>
        /// The item's pendencyId member, whatever its casing (the driver reads either).
        /// </summary>
        private static string? ChaveId(JsonObject item) => item.Select(p => p.Key).FirstOrDefault(k => k.Equals("pendencyId", StringComparison.OrdinalIgnoreCase));

        private static int Id(JsonObject item) => (int)item[ChaveId(item)!]!;

        private JsonObject Pendencias(long? dispositivo)
        {
            var resposta = new JsonObject();
            lock (pendencias)
            {
                foreach (var lista in Listas)
                {
                    var itens = pendencias.Where(p => p.Lista == lista && (dispositivo == null || p.Dispositivo == dispositivo)).ToList();
                    if (itens.Count > 0)
                        resposta[lista] = new JsonArray(itens.Select(p => (JsonNode)p.Item.DeepClone()).ToArray());
                }
            }
            return resposta;
        }

        private IEnumerable<JsonObject> Dispositivos() => dados["devices"]!.AsArray().Select(d => d!.AsObject());

        private JsonObject? Dispositivo(long id) => Dispositivos().FirstOrDefault(d => (long)d["Id"]! == id);

        private IEnumerable<JsonObject> Pessoas() => dados["people"]!.AsArray().Select(p => p!.AsObject());

        private static IEnumerable<JsonObject> Cartoes(JsonObject pessoa) => pessoa["cardList"]!.AsArray().Select(c => c!.AsObject());

        private JsonObject? PorCartao(string? cartao) => Pessoas().FirstOrDefault(p => Cartoes(p).Any(c => (string?)c["cardNumber"] == cartao));

        /// <summary>
        /// The person with the photo's address on this server.
        /// </summary>
        private static JsonObject ComFoto(JsonObject pessoa, string baseFotos)
        {
            var copia = pessoa.DeepClone().AsObject();
            copia["photoUrl"] = baseFotos + (string)pessoa["photoUrl"]!;
            return copia;
        }

        private static IResult Json(JsonNode? no) => no == null ? Results.NotFound() : Results.Content(no.ToJsonString(), "application/json");
    }
}
