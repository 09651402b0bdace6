/*
 * Sends card and door records from a reader connected to the running driver and checks the
 * reader's replies and the driver's posts to the platform. Each test connects its own reader,
 * waits for enrolment and a clock sync to finish, and drops the reader afterwards. Registro counts
 * reader messages and platform posts before each send, so every check sees only what that one
 * record produced.
 */
using System.Text.Json.Nodes;
using LeitorStub;

namespace DriverFaceTests
{
    /// <summary>
    /// Records of the door reader answered and posted to the platform.
    /// </summary>
    public class AcessoTests : IAsyncLifetime
    {
        private Leitor leitor;

        public async Task InitializeAsync()
        {
            leitor = await Driver.ConectarLeitor();
            // Records sent while user 999 is still being enrolled would mix with that traffic, so
            // the test starts only once the reader holds the user and the driver has no
            // registration command left.
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(999) && !Driver.Leitor.lstComandosCadastro.Any());
            // The reader's clock and the driver's offset from the same area GMT.
            Assert.True(Driver.Finalizada(Driver.Pendencia("DeviceDateTime", new JsonObject { ["ManagerDeviceId"] = 1 })));
            // The count covers every settime since the reader connected; waiting for two means the
            // pendency's clock command has also reached the reader before any record is sent.
            Driver.Esperar(() => leitor.Recebidos.Count(m => (string?)m["cmd"] == "settime") == 2);
        }

        public async Task DisposeAsync()
        {
            await Driver.Desconectar(leitor);
        }

        /// <summary>
        /// Sends the record and returns the reader's answer (the access, else the acknowledgement
        /// every record ends with) and what the platform got meanwhile.
        /// </summary>
        private async Task<(JsonObject Resposta, List<(string Caminho, string Corpo)> Postado)> Registro(Func<Task> envio, string caminho)
        {
            int recebidas = leitor.Recebidos.Count, postados = Driver.Plataforma.Recebidos.Count;
            await envio();
            // Both halves are asynchronous: the reply carrying the reader's current LogIndex marks
            // the record as answered, and the post to caminho marks the platform side; waiting for
            // only one could miss the other.
            Driver.Esperar(() => leitor.Recebidos.Skip(recebidas).Any(m => (int?)m["logindex"] == leitor.LogIndex) && Driver.Postados(caminho, postados).Any());
            var respostas = leitor.Recebidos.Skip(recebidas).Where(m => (string?)m["ret"] == "sendlog").ToList();
            // A record may get several sendlog replies; the one with an access field is preferred,
            // and if none has it, the first reply, the acknowledgement, is returned.
            return (respostas.FirstOrDefault(m => m["access"] != null) ?? respostas.First(), Driver.Plataforma.Recebidos.Skip(postados).ToList());
        }

        private static JsonObject Acesso(List<(string Caminho, string Corpo)> postado)
        {
            // Single on both levels fails the test if the record produced more than one access
            // post or a post with more than one entry.
            return JsonNode.Parse(postado.Single(p => p.Caminho == "notify/person/access").Corpo)!.AsArray().Single()!.AsObject();
        }

        [Fact]
        public async Task CartaoValidoENegadoRespondidosEPostadosOnline()
        {
            var (resposta, postado) = await Registro(() => leitor.EnviarCartao(10012345), "notify/person/access");
            Assert.Equal((1, "Acesso liberado", "Acesso liberado"), ((int)resposta["access"]!, (string)resposta["message"]!, (string)resposta["voice"]!));
            var acesso = Acesso(postado);
            Assert.Equal(("ONLINE", "ACCESS_VALID", 101, 11, "ENTRANCE"), ((string)acesso["status"]!, (string)acesso["accessType"]!, (int)acesso["personId"]!, (int)acesso["deviceId"]!, (string)acesso["accessDirection"]!));
            Assert.Contains(postado, p => p.Caminho == "device/accessrequest" && p.Corpo == "{\"deviceId\":11,\"cardId\":10012345}");

            (resposta, postado) = await Registro(() => leitor.EnviarCartao(55555), "notify/person/access");
            Assert.Equal((0, "Acesso negado"), ((int)resposta["access"]!, (string)resposta["message"]!));
            Assert.Equal("ACCESS_DENIED", (string)Acesso(postado)["accessType"]!);
        }

        [Fact]
        public async Task DirecaoDeSaidaQuandoADonaEstaNaAreaQueOLeitorDeixa()
        {
            var ana = Driver.Plataforma.Dados["people"]![0]!.AsObject();
            ana["personCheckLevel"] = true;
            // Turning on personCheckLevel with the owner in location 10 makes the same card come
            // out as EXIT; with location 20 it is ENTRANCE again.
            ana["currentOwnerLocation"] = 10;
            try
            {
                var (_, postado) = await Registro(() => leitor.EnviarCartao(10012345), "notify/person/access");
                Assert.Equal("EXIT", (string)Acesso(postado)["accessDirection"]!);

                ana["currentOwnerLocation"] = 20;
                (_, postado) = await Registro(() => leitor.EnviarCartao(10012345), "notify/person/access");
                Assert.Equal("ENTRANCE", (string)Acesso(postado)["accessDirection"]!);
            }
            finally
            {
                // The platform's people list is shared by every test, so both keys are removed
                // even when an assertion fails.
                ana.Remove("personCheckLevel");
                ana.Remove("currentOwnerLocation");
            }
        }

        [Fact]
        public async Task RegistroAntigoConfirmadoEPostadoOffline()
        {
            // A record 600 seconds old is only acknowledged (result true, reason 1, no access) and
            // reaches the platform as OFFLINE without an online access request.
            var (resposta, postado) = await Registro(() => leitor.EnviarCartao(10012346, 600), "notify/person/access");
            Assert.Equal((true, 1), ((bool)resposta["result"]!, (int)resposta["reason"]!));
            Assert.Null(resposta["access"]);
            var acesso = Acesso(postado);
            Assert.Equal(("OFFLINE", 10012346L), ((string)acesso["status"]!, (long)acesso["cardId"]!));
            Assert.DoesNotContain(postado, p => p.Caminho == "device/accessrequest");
        }

        [Fact]
        public async Task PortaAbertaAposAcessoArrombadaSemAcessoEFechada()
        {
            await Registro(() => leitor.EnviarCartao(10012345), "notify/person/access");
            var (_, postado) = await Registro(() => leitor.EnviarPorta(5), "notify/device/event");
            Assert.Contains("DOOR_OPENED", postado.Single(p => p.Caminho == "notify/device/event").Corpo);

            // Closing the door posts nothing to wait for, so the test waits for the reader's reply
            // with the current LogIndex and then checks that the driver no longer holds an
            // answered access.
            await leitor.EnviarPorta(0);
            Driver.Esperar(() => leitor.Recebidos.Any(m => (int?)m["logindex"] == leitor.LogIndex));
            Assert.Null(Driver.Leitor.acessoAtual.Resposta);

            (_, postado) = await Registro(() => leitor.EnviarPorta(5), "notify/device/event");
            // Opening with no access since the close is DOOR_FORCED, and so is opening after the
            // denied card below.
            Assert.Contains("DOOR_FORCED", postado.Single(p => p.Caminho == "notify/device/event").Corpo);

            await Registro(() => leitor.EnviarCartao(55555), "notify/person/access");
            (_, postado) = await Registro(() => leitor.EnviarPorta(5), "notify/device/event");
            Assert.Contains("DOOR_FORCED", postado.Single(p => p.Caminho == "notify/device/event").Corpo);
        }
    }
}
