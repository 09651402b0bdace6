/*
 * Tests of the driver's start-up and of readers connecting and dropping. Most tests share a
 * running driver, a stub reader and a platform stub through the Driver helper. Two tests run the
 * service as a separate process through Servico instead, each with its own folder, settings file
 * and ports. Tests that change shared platform data or the TZ variable put them back in a finally
 * block, so tests that run later see the same setup.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using DriverFaceService.DA;
using DriverFaceService.Servico.Online;
using PlataformaStub;

namespace DriverFaceTests
{
    /// <summary>
    /// The start, a reader dialling in, a reader dropping and the platform's
    /// WebSocket coming back.
    /// </summary>
    public class InicioTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so Driver.Preparar runs before
        /// every test in this class.
        /// </summary>
        public InicioTests()
        {
            Driver.Preparar();
        }

        [Fact]
        public async Task IniciaGuardaOsLeitoresAbreAPortaEConectaAPlataforma()
        {
            // The reader row read back from the SQLite base shows that the start stored the
            // platform's reader along with its IP.
            var leitor = new DriverFaceBrimenoSqlite().Leitores().Single(l => l.Id == 1);
            Assert.Equal("127.0.0.1", leitor.Ip);
            // The start posts the ids of its readers to driver/status, and reader 1 must be among
            // them.
            Assert.Contains("{\"id\":[1]}", Driver.Postados("driver/status"));
            Assert.True(Driver.Plataforma.WebSocketConectado);
            // A successful connect shows the driver's listening port is open, so a second attempt
            // to open the same port has to fail.
            using var porta = new TcpClient();
            porta.Connect("127.0.0.1", Ambiente.PortaLeitor);
            // A port already in use is reported as not opened, so the start tries again.
            Assert.False(await new ComunicacaoLeitor().AbrirPortaComunicacao(Ambiente.PortaLeitor));
        }

        [Fact]
        public async Task LeitorRegistradoRecebeRelogioConfiguracaoEAdmin()
        {
            // Recebidos collects every message the driver sent to the stub reader, in the order
            // they arrived.
            var leitor = await Driver.ConectarLeitor();

            // The driver answers the reader's registration with nosenduser set to true.
            var reg = leitor.Recebidos.First(m => (string?)m["ret"] == "reg");
            Assert.True((bool)reg["nosenduser"]!);
            Assert.Contains(leitor.Recebidos, m => (string?)m["cmd"] == "settime");
            Assert.Contains(leitor.Recebidos, m => (string?)m["cmd"] == "setdevlock");
            // The admin user 999 arrives after the clock and lock commands, so the test waits for
            // it before reading its admin flag and password.
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(999));
            Assert.Equal((1, 1234), ((int)leitor.Usuarios[999]["admin"]!, (int)leitor.Usuarios[999]["pwd"]!));
            Assert.Equal("FACE0001", Driver.Leitor.NumeroSerial);

            // A user enrolled at the reader with a kind the driver does not keep is acknowledged.
            await leitor.Enviar(new JsonObject { ["cmd"] = "senduser", ["enrollid"] = 555, ["name"] = "Digital", ["backupnum"] = 1, ["admin"] = 0, ["record"] = "AAAA" });
            // The driver acknowledges the enrolment, and Status staying true shows the reader was
            // not dropped because of it.
            Driver.Esperar(() => leitor.Recebidos.Any(m => (string?)m["ret"] == "senduser"));
            Assert.True(Driver.Leitor.Status);

            await Driver.Desconectar(leitor);
            Assert.False(Driver.Leitor.Status);
        }

        [Fact]
        public async Task LeitorDeDispositivoSemPropriedadesNaoDerrubaODriver()
        {
            // Without extensibleConfiguration the admin user cannot be looked up when the reader
            // dials in; that is logged and the driver goes on.
            var dispositivo = Driver.Plataforma.Dados["devices"]![0]!.AsObject();
            // The removed node is kept so the finally block can put the same node back.
            var propriedades = dispositivo["extensibleConfiguration"]!;
            dispositivo.Remove("extensibleConfiguration");
            try
            {
                // The UPDATED pendency makes the driver reload device 1, so it sees the device
                // without the property before the reader connects.
                Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "UPDATED" })));
                var leitor = await Driver.ConectarLeitor();
                // The delay gives the driver time to attempt the lookup and log it before the
                // reader disconnects.
                await Task.Delay(500);
                await Driver.Desconectar(leitor);
            }
            finally
            {
                dispositivo["extensibleConfiguration"] = propriedades;
                // The same pendency after restoring the property brings the driver's copy of the
                // device back for later tests.
                Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "UPDATED" })));
            }
        }

        [Fact]
        public async Task HorariosEmUtcNumFusoDeMeiaHora()
        {
            // The device takes its area's GMT (-120); the host runs at UTC+5:30.
            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "UPDATED" })));
            // On Unix, .NET takes the local zone from TZ. ClearCachedData drops the cached local
            // zone so that the new value is used.
            var fuso = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // Posts made before this point are skipped, so an earlier DEVICE_ONLINE event
                // cannot satisfy the check.
                int desde = Driver.Plataforma.Recebidos.Count;
                var leitor = await Driver.ConectarLeitor();
                // The reader's clock is about 120 minutes behind UTC, within one minute either
                // way. This follows the device's GMT of -120 and not the host's offset of +330
                // minutes.
                Assert.InRange((leitor.Relogio - DateTime.UtcNow).TotalMinutes, -121, -119);
                var online = JsonNode.Parse(Driver.Postados("notify/device/event", desde).First(c => c.Contains("DEVICE_ONLINE")))![0]!;
                // The event date, converted with AdjustToUniversal, is within a minute of UtcNow,
                // so event times are sent in UTC whatever the host's zone.
                Assert.InRange((DateTime.Parse((string)online["date"]!, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) - DateTime.UtcNow).TotalMinutes, -1, 1);
                // Disconnecting with commands still queued would leave them behind for the next
                // test.
                Driver.Esperar(() => !Driver.Leitor.lstComandosCadastro.Any());
                await Driver.Desconectar(leitor);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", fuso);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void SemBancoNaoInicia()
        {
            // The folder has no DB subfolder, so the service finds no database.
            var pasta = Directory.CreateDirectory(Path.Combine(Ambiente.Pasta, "sem-banco")).FullName;
            // The call waits up to 30 seconds for the line that says communication did not start,
            // and returns everything printed up to then.
            var saida = Servico(pasta, new Dictionary<string, object> { ["Projeto"] = 1, ["CaminhoInstalacao"] = pasta, ["LogCaminho"] = pasta },
                out var processo, "Comunicação não iniciada");
            // The process is killed because it may keep running after it prints that message.
            processo.Kill();
            Assert.Contains("Banco de dados não encontrado", saida);
        }

        [Fact]
        public async Task PlataformaQueVoltaRecebeOsLeitoresOnlineEProcessaSuasPendencias()
        {
            // The driver is still starting (TempoComunicacaoInicial) when the platform drops it;
            // once running, a drop ends the process so that the host restarts it.
            var pasta = Directory.CreateDirectory(Path.Combine(Ambiente.Pasta, "reconexao")).FullName;
            // The process gets its own database with readers 1 and 2. Only the first one's IP is
            // used by the stub reader that connects.
            Directory.CreateDirectory(Path.Combine(pasta, "DB"));
            Ambiente.CriarBanco(Path.Combine(pasta, "DB", "DriverFaceBrimeno.db"));
            using (var banco = new System.Data.SQLite.SQLiteConnection($"Data Source={Path.Combine(pasta, "DB", "DriverFaceBrimeno.db")}"))
            {
                banco.Open();
                using var comando = banco.CreateCommand();
                comando.CommandText = "INSERT INTO LeitorFacial(IdLeitorFacial, Ip) VALUES (1, '127.0.0.1'), (2, '127.0.0.2')";
                comando.ExecuteNonQuery();
            }
            // This platform stub and the service's ports are offset by 4, so they do not clash
            // with the stub and ports that the other tests share.
            var plataforma = Plataforma.Iniciar(Ambiente.PortaPlataforma + 4, Path.Combine(AppContext.BaseDirectory, "data.json"));
            // Device 2 is a reader that never dials in.
            var segundo = plataforma.Dados["devices"]![0]!.DeepClone().AsObject();
            segundo["Id"] = 2;
            segundo["NetworkIdentification"] = "127.0.0.2";
            plataforma.Dados["devices"]!.AsArray().Add(segundo);
            // A null awaited text makes Servico return at once, leaving the process running for
            // the test to drive.
            Servico(pasta, new Dictionary<string, object>
            {
                ["Projeto"] = 1, ["CaminhoInstalacao"] = pasta, ["LogCaminho"] = pasta, ["TempoComunicacaoInicial"] = 120000,
                ["PortaLeitor"] = Ambiente.PortaLeitor + 4, ["UrlDBSenior"] = $"http://127.0.0.1:{Ambiente.PortaPlataforma + 4}/",
                ["UrlWebSocket"] = $"ws://127.0.0.1:{Ambiente.PortaPlataforma + 4}/websocket/pendency",
            }, out var processo, null);
            try
            {
                Driver.Esperar(() => plataforma.WebSocketConectado);
                await Task.Delay(1000);
                var leitor = await LeitorStub.Leitor.Conectar(Ambiente.PortaLeitor + 4, "FACE0002");
                Driver.Esperar(() => plataforma.Recebidos.Any(r => r.Corpo.Contains("DEVICE_ONLINE")));

                // The pendency is added while the WebSocket is down, so only a reconnected driver
                // can pick it up.
                plataforma.DerrubarWebSocket();
                plataforma.AdicionarPendencia(1, "DeviceStatus", new System.Text.Json.Nodes.JsonObject { ["managerDeviceId"] = 1 });

                // A second DEVICE_ONLINE together with a pendency/success shows that the driver
                // reconnected, announced the online reader again and handled the queued pendency.
                // The wait gets a longer limit of 40.
                Driver.Esperar(() => plataforma.Recebidos.Count(r => r.Corpo.Contains("DEVICE_ONLINE")) == 2 && plataforma.Recebidos.Any(r => r.Caminho == "pendency/success"), 40);
                Assert.Contains(plataforma.Recebidos, r => r.Caminho == "device/status" && r.Corpo.Contains("FACE0002"));

                // Notices reach the driver again, one longer than its receive buffer too, without
                // another reconnection; the reader that never dialled in is reported offline.
                plataforma.AdicionarPendencia(1, new string('x', 2000), new JsonObject());
                plataforma.AdicionarPendencia(2, "DeviceStatus", new JsonObject { ["managerDeviceId"] = 2 });
                Driver.Esperar(() => plataforma.Recebidos.Any(r => r.Caminho == "device/status" && r.Corpo.Contains("\"managerDeviceId\":2,\"status\":[{\"key\":\"Status\",\"value\":\"[OFFLINE]\"}]")));
                // The count staying at 2 shows that the long notice did not cause another
                // reconnection.
                Assert.Equal(2, plataforma.Recebidos.Count(r => r.Corpo.Contains("DEVICE_ONLINE")));
                await leitor.Fechar();
            }
            finally
            {
                // Killing the process in finally keeps it from outliving a failed assertion.
                processo.Kill();
            }
        }

        /// <summary>
        /// The service as its own process, with its settings in a registry file of its own; returns
        /// what it printed up to the awaited text, when one is given.
        /// </summary>
        private static string Servico(string pasta, Dictionary<string, object> valores, out Process processo, string? aguardado)
        {
            var registro = Path.Combine(pasta, "registry.json");
            // The settings file holds one object keyed by Ambiente.Chave, with the given values
            // inside it.
            File.WriteAllText(registro, JsonSerializer.Serialize(new Dictionary<string, object> { [Ambiente.Chave] = valores }));
            var inicio = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DriverFaceService.dll"))
            {
                WorkingDirectory = pasta,
                RedirectStandardOutput = true,
            };
            // DRIVERFACE_REGISTRY points the child process at this file for its settings.
            inicio.Environment["DRIVERFACE_REGISTRY"] = registro;
            processo = Process.Start(inicio)!;
            var saida = new System.Text.StringBuilder();
            var lido = new TaskCompletionSource();
            // Output lines arrive on another thread, so the builder is locked. e.Data is null when
            // the stream ends, and AppendLine then adds an empty line.
            processo.OutputDataReceived += (s, e) =>
            {
                lock (saida) saida.AppendLine(e.Data);
                if (aguardado != null && e.Data?.Contains(aguardado) == true)
                    lido.TrySetResult();
            };
            processo.BeginOutputReadLine();
            if (aguardado != null)
                lido.Task.Wait(TimeSpan.FromSeconds(30));
            lock (saida) return saida.ToString();
        }
    }
}
