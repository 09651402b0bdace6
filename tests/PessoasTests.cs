/*
 * Tests of people and cards going from platform pendencies to the reader. Before each test the
 * base is cleared and a new stub reader connects, and the setup waits until the admin user is
 * present and the command queue is empty. Each test queues pendencies with Driver.Pendencia.
 * Driver.Finalizada reports whether the driver completed a pendency. The results are checked in
 * the stub reader's Usuarios and Recebidos and in the row counts of the SQLite tables. IncluirFoto
 * builds an IncludePhoto payload whose photo is served by the platform stub.
 */
using System.Text.Json.Nodes;
using DriverFaceService.DA;
using LeitorStub;

namespace DriverFaceTests
{
    /// <summary>
    /// People carried from a platform pendency to the reader and the outcome back.
    /// </summary>
    public class PessoasTests : IAsyncLifetime
    {
        /// <summary>
        /// Set in InitializeAsync, which xUnit calls before each test.
        /// </summary>
        private Leitor leitor;

        public async Task InitializeAsync()
        {
            // The base is cleared before the reader connects, so the driver handles the connection
            // with an empty base.
            Driver.LimparBanco();
            leitor = await Driver.ConectarLeitor();
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(999) && !Driver.Leitor.lstComandosCadastro.Any());
        }

        public async Task DisposeAsync()
        {
            // A command in flight when the reader drops is never resent, so the queue drains first.
            Driver.Esperar(() => !Driver.Leitor.lstComandosCadastro.Any(), 30);
            await Driver.Desconectar(leitor);
        }

        private static JsonObject IncluirFoto(int pessoa, string nome, JsonArray cartoes)
        {
            return new JsonObject
            {
                ["PersonId"] = pessoa, ["PersonName"] = nome, ["PhotoUrl"] = $"http://127.0.0.1:{Ambiente.PortaPlataforma}/photos/{pessoa}.jpg", ["CardList"] = cartoes,
            };
        }

        [Fact]
        public void FotoIncluidaChegaAoLeitorComFotoECartao()
        {
            // Both pendencies are queued before either is awaited, so the driver has two people to
            // send in turn.
            var ana = Driver.Pendencia("IncludePhoto", IncluirFoto(101, "Ana Souza", Driver.Cartoes(("10012345", "RFID_CARD"))));
            var bruno = Driver.Pendencia("IncludePhoto", IncluirFoto(102, "Bruno Lima", Driver.Cartoes(("10012346", "RFID_CARD"))));

            Assert.True(Driver.Finalizada(ana));
            Assert.True(Driver.Finalizada(bruno));
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(10012345) && leitor.Usuarios.ContainsKey(10012346));
            var usuario = leitor.Usuarios[10012345];
            // The enrollid is the card number, and backupnum 50 carries the photo. The card field
            // 6565945 equals 100 × 65536 + 12345, the same rule as Utils.ConvertWg26toWg10.
            Assert.Equal((50, 6565945L, "Ana Souza"), ((int)usuario["backupnum"]!, (long)usuario["card"]!, (string)usuario["name"]!));
            Assert.NotNull(Convert.FromBase64String((string)usuario["record"]!));
            // The Comandos table is empty once the reader has answered every command.
            Driver.Esperar(() => Driver.Contar("Comandos") == 0);
        }

        [Fact]
        public void PessoaSemCartaoUtilizavelERecusada()
        {
            var semCartao = Driver.Pendencia("IncludePhoto", IncluirFoto(104, "Sem Cartao", Driver.Cartoes(("", "RFID_CARD"))));
            var outraTecnologia = Driver.Pendencia("IncludePhoto", IncluirFoto(105, "Outro Cartao", Driver.Cartoes(("900", "BARCODE_CARD"))));

            // An empty card number and a BARCODE_CARD card both leave the pendency unfinished, and
            // no command is stored.
            Assert.False(Driver.Finalizada(semCartao));
            Assert.False(Driver.Finalizada(outraTecnologia));
            Assert.Equal(0, Driver.Contar("Comandos"));
        }

        [Fact]
        public void FilaEnviaUmComandoPorRespostaDoLeitor()
        {
            int duplicada = 0;
            // Returning null lets the stub give its normal reply. Card 10012345 always fails for
            // picture quality, and 10012346 fails only the first time, as a duplicate of face 77.
            leitor.Resposta = comando =>
            {
                if ((string?)comando["cmd"] != "setuserinfo")
                    return null;
                var id = (long)comando["enrollid"]!;
                if (id == 10012345)
                    return new JsonObject { ["ret"] = "setuserinfo", ["result"] = false, ["enrollid"] = id, ["backupnum"] = 50, ["msg"] = "picture quality too low" };
                if (id == 10012346 && duplicada++ == 0)
                    return new JsonObject { ["ret"] = "setuserinfo", ["result"] = false, ["enrollid"] = id, ["backupnum"] = 50, ["msg"] = "face is double,id=77" };
                return null;
            };
            int desde = leitor.Recebidos.Count;

            Driver.Finalizada(Driver.Pendencia("IncludePhoto", IncluirFoto(101, "Ana Souza", Driver.Cartoes(("10012345", "RFID_CARD")))));
            Driver.Finalizada(Driver.Pendencia("IncludePhoto", IncluirFoto(102, "Bruno Lima", Driver.Cartoes(("10012346", "RFID_CARD")))));
            Driver.Finalizada(Driver.Pendencia("IncludePhoto", IncluirFoto(103, "Carla Dias", Driver.Cartoes(("10012347", "RFID_CARD")))));

            Driver.Esperar(() => leitor.Usuarios.ContainsKey(10012346) && leitor.Usuarios.ContainsKey(10012347) && Driver.Contar("Comandos") == 0);
            var enviados = leitor.Recebidos.Skip(desde).Select(m => $"{m["cmd"]} {m["enrollid"]}").ToList();
            // A picture-quality failure is sent only once and not retried, so that person never
            // reaches the reader.
            Assert.Equal(1, enviados.Count(c => c == "setuserinfo 10012345"));
            var duplicado = enviados.IndexOf("setuserinfo 10012346");
            // After a duplicate-face reply, the next command deletes the user id named in the
            // message (77), and the rejected person is sent again later.
            Assert.Equal("deleteuser 77", enviados[duplicado + 1]);
            Assert.Equal("setuserinfo 10012346", enviados.Skip(duplicado + 2).First(c => c.StartsWith("setuserinfo")));
            Assert.False(leitor.Usuarios.ContainsKey(10012345));
        }

        [Fact]
        public async Task FotoECartaoExcluidosDoLeitor()
        {
            Driver.Finalizada(Driver.Pendencia("IncludePhoto", IncluirFoto(101, "Ana Souza", Driver.Cartoes(("10012345", "RFID_CARD")))));
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(10012345));
            await Task.Delay(200);

            Assert.True(Driver.Finalizada(Driver.Pendencia("ExcludePhoto", new JsonObject { ["PersonId"] = 101 })));
            Driver.Esperar(() => !leitor.Usuarios.ContainsKey(10012345));

            // Carla is not stored here: her first card on the platform is the one deleted.
            Assert.True(Driver.Finalizada(Driver.Pendencia("ExcludePhoto", new JsonObject { ["PersonId"] = 103 })));
            // Enrollid 900 was never on the reader, so the test checks for the delete command and
            // not for a missing user.
            Driver.Esperar(() => leitor.Recebidos.Any(m => (string?)m["cmd"] == "deleteuser" && (long)m["enrollid"]! == 900));

            // ExcludeCard sends a deleteuser whose enrollid is the card number.
            Assert.True(Driver.Finalizada(Driver.Pendencia("ExcludeCard", new JsonObject { ["Card"] = "10012346" })));
            Driver.Esperar(() => leitor.Recebidos.Any(m => (string?)m["cmd"] == "deleteuser" && (long)m["enrollid"]! == 10012346));

            // An unknown person leaves the pendency unfinished.
            Assert.False(Driver.Finalizada(Driver.Pendencia("ExcludePhoto", new JsonObject { ["PersonId"] = 999999 })));
        }

        [Fact]
        public void CartaoIncluidoEnviaODonoAoLeitor()
        {
            // IncludeCard gives only an owner id, so the driver has to fetch the owner's name and
            // photo before it sends the user. Hence the longer limit of 30.
            var carla = Driver.Pendencia("IncludeCard", new JsonObject { ["CardNumber"] = "10012347", ["CardTechnology"] = "RFID_CARD", ["OwnerType"] = "PERSON", ["OwnerId"] = 103 });
            var bruno = Driver.Pendencia("IncludeCard", new JsonObject { ["CardNumber"] = "10012346", ["CardTechnology"] = "RFID_CARD", ["OwnerType"] = "PERSON", ["OwnerId"] = 102 });

            Assert.True(Driver.Finalizada(carla, 30));
            Assert.True(Driver.Finalizada(bruno, 30));
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(10012347) && leitor.Usuarios.ContainsKey(10012346));
            // The name comes from the platform's record for person 103.
            Assert.Equal("Carla Dias", (string)leitor.Usuarios[10012347]["name"]!);
        }

        [Fact]
        public void ListaDeFotosLimpaOLeitorVazioEEnviaPeloCartaoDaLeitora()
        {
            // A card stored for another reader leaves this one's base empty.
            new DriverFaceBrimenoSqlite().InserirCartao(2, 201, 4661, "Outro Leitor");
            int desde = leitor.Recebidos.Count;
            // This reader's base is empty, so the list starts with cleanuser before the three
            // people are sent.
            Assert.True(Driver.Finalizada(Driver.Pendencia("LoadCredentialFacialList", new JsonObject { ["ManagerDeviceId"] = 1 })));

            Driver.Esperar(() => new[] { 10012345L, 10012346L, 10012347L }.All(leitor.Usuarios.ContainsKey));
            Assert.Contains(leitor.Recebidos.Skip(desde), m => (string?)m["cmd"] == "cleanuser");
            Assert.Equal(3, Driver.Contar("PessoaLeitorFacial"));
            // After the load, person 103 is stored for reader 1 with card 10012347.
            Assert.Equal("10012347", new DriverFaceBrimenoSqlite().BuscarPessoaCadastrada(103, 1).card.cardNumber);
        }

        [Fact]
        public void ListaDeFotosNaoLimpaOLeitorComPessoasNaBase()
        {
            // A card stored for reader 1 makes its base non-empty, so the load must not send
            // cleanuser.
            new DriverFaceBrimenoSqlite().InserirCartao(1, 200, 4660, "Cartao Solto");
            int desde = leitor.Recebidos.Count;

            Assert.True(Driver.Finalizada(Driver.Pendencia("LoadCredentialFacialList", new JsonObject { ["ManagerDeviceId"] = 1 })));

            // The card-only person goes to the reader after the people with photo.
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(4660) && leitor.Usuarios.ContainsKey(10012345));
            Assert.DoesNotContain(leitor.Recebidos.Skip(desde), m => (string?)m["cmd"] == "cleanuser");
        }

        [Fact]
        public void ListaDeLiberacaoGuardaOsCartoesEEnviaUsuariosDeCartao()
        {
            int desde = leitor.Recebidos.Count;
            // The allow list clears the reader, stores three cards in CartaoLeitorFacial and sends
            // each person as a card-only user.
            Assert.True(Driver.Finalizada(Driver.Pendencia("LoadAllowCardList", new JsonObject { ["ManagerDeviceId"] = 1 })));

            Assert.Contains(leitor.Recebidos.Skip(desde), m => (string?)m["cmd"] == "cleanuser");
            Assert.Equal(3, Driver.Contar("CartaoLeitorFacial"));
            Driver.Esperar(() => new[] { 10012345L, 10012346L, 10012347L }.All(leitor.Usuarios.ContainsKey));
            var usuario = leitor.Usuarios[10012346];
            // A card-only user has backupnum 0, record "0" and the converted card 6565946, which
            // is 100 × 65536 + 12346.
            Assert.Equal((0, "0", 6565946L), ((int)usuario["backupnum"]!, (string)usuario["record"]!, (long)usuario["card"]!));
        }
    }
}
