/*
 * Sends device pendencies through the platform and checks what the driver makes the connected
 * reader do and what it posts back. Each test gets a freshly enrolled reader, and most checks
 * count reader commands from an index taken just before the pendency. DisposeAsync waits for the
 * driver's command queue to drain and disconnects only a reader that is still online, since
 * several tests drop it themselves to see pendencies fail. Changes to the shared platform data,
 * the device's TIPO and the areas list, are undone in finally blocks.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DriverFaceService.DA;
using LeitorStub;

namespace DriverFaceTests
{
    /// <summary>
    /// Device pendencies carried to the reader and their outcome back.
    /// </summary>
    public class DispositivosTests : IAsyncLifetime
    {
        private Leitor leitor;

        public async Task InitializeAsync()
        {
            leitor = await Driver.ConectarLeitor();
            Driver.Esperar(() => leitor.Usuarios.ContainsKey(999) && !Driver.Leitor.lstComandosCadastro.Any());
        }

        public async Task DisposeAsync()
        {
            // Up to 30 s, because reconfiguring the reader can leave commands queued that would
            // otherwise reach the next test's reader.
            Driver.Esperar(() => !Driver.Leitor.lstComandosCadastro.Any(), 30);
            // A reader a test already dropped leaves Status false, and Desconectar would then wait
            // for a DEVICE_OFFLINE post that does not come.
            if (leitor.Recebidos.Count > 0 && Driver.Leitor.Status)
                await Driver.Desconectar(leitor);
        }

        private int Recebidos(string cmd, int desde) => leitor.Recebidos.Skip(desde).Count(m => (string?)m["cmd"] == cmd);

        /// <summary>
        /// Changes the TIPO property of the platform's first device and sends an UPDATED pendency
        /// so the driver applies it; the pendency must succeed.
        /// </summary>
        private static void Tipo(string tipo)
        {
            var propriedades = Driver.Plataforma.Dados["devices"]![0]!["extensibleConfiguration"]!["extensiblePropertyList"]!.AsArray();
            propriedades.First(p => (string?)p!["key"] == "TIPO")!["value"] = tipo;
            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "UPDATED" })));
        }

        [Fact]
        public async Task StatusDoLeitorOnlineEOffline()
        {
            // The id is kept because the offline status below is expected under the next id,
            // pendencia + 1.
            var pendencia = Driver.Pendencia("DeviceStatus", new JsonObject { ["managerDeviceId"] = 1 });
            Assert.True(Driver.Finalizada(pendencia));
            var status = Driver.Postados("device/status").Last();
            Assert.Contains("FACE0001", status);
            Assert.Contains("stub-1.0", status);
            Assert.Contains("\"value\":\"3000\"", status);

            await Driver.Desconectar(leitor);
            int desde = Driver.Plataforma.Recebidos.Count;
            Driver.Pendencia("DeviceStatus", new JsonObject { ["managerDeviceId"] = 1 });
            Driver.Esperar(() => Driver.Postados("device/status", desde).Any());
            // With the reader gone the status holds only the [OFFLINE] entry.
            Assert.Equal("{\"pendencyId\":" + (pendencia + 1) + ",\"managerDeviceId\":1,\"status\":[{\"key\":\"Status\",\"value\":\"[OFFLINE]\"}]}", Driver.Postados("device/status", desde).Single());
        }

        [Fact]
        public void DispositivoRemovidoCriadoEAtualizado()
        {
            var banco = new DriverFaceBrimenoSqlite();
            // REMOVED and DEVICE_REMOVED both delete reader 1 from the database; CREATED stores it
            // again with Gmt 0, and UPDATED then stores -120.
            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "REMOVED" })));
            Assert.DoesNotContain(banco.Leitores(), l => l.Id == 1);

            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "CREATED" })));
            Assert.Equal(0, banco.Leitores().Single(l => l.Id == 1).Gmt);

            int desde = leitor.Recebidos.Count;
            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "UPDATED" })));
            Assert.Equal(-120, banco.Leitores().Single(l => l.Id == 1).Gmt);
            // An update reconfigures the connected reader: one setdevlock, one setdevinfo and user
            // 999 sent again.
            Driver.Esperar(() => Recebidos("setdevlock", desde) == 1 && Recebidos("setdevinfo", desde) == 1
                && leitor.Recebidos.Skip(desde).Any(m => (string?)m["cmd"] == "setuserinfo" && (long)m["enrollid"]! == 999));

            // CREATED for a reader already stored: finalized, and the connected reader configured again.
            desde = leitor.Recebidos.Count;
            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "CREATED" })));
            Driver.Esperar(() => Recebidos("setdevlock", desde) == 1 && Recebidos("setdevinfo", desde) == 1
                && leitor.Recebidos.Skip(desde).Any(m => (string?)m["cmd"] == "setuserinfo" && (long)m["enrollid"]! == 999));

            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "DEVICE_REMOVED" })));
            Assert.DoesNotContain(banco.Leitores(), l => l.Id == 1);
            // Reader 1 is created again at the end so later tests find it stored.
            Assert.True(Driver.Finalizada(Driver.Pendencia("Device", new JsonObject { ["ManagerDeviceId"] = 1, ["Operation"] = "CREATED" })));
        }

        [Fact]
        public async Task RelogioAcertadoPeloGmtDaArea()
        {
            int desde = leitor.Recebidos.Count;
            // Updating the controlled areas sets the driver's Gmt to -120, so the reader's clock
            // is set about 120 minutes behind UTC; the range allows one minute for delays.
            Assert.True(Driver.Finalizada(Driver.Pendencia("DatamartUpdated", new JsonObject { ["driverId"] = 1, ["datamartObjectType"] = "AREA_CONTROLLED" }), 30));
            Assert.Equal(-120, Driver.Leitor.Gmt);
            Driver.Esperar(() => Recebidos("settime", desde) == 1);
            Assert.InRange((leitor.Relogio - DateTime.UtcNow).TotalMinutes, -121, -119);

            var areas = Driver.Plataforma.Dados["areas"]!;
            // With the areas list empty the same sync falls back to -180 and the clock moves to
            // about 180 minutes behind UTC.
            Driver.Plataforma.Dados["areas"] = new JsonArray();
            try
            {
                Assert.True(Driver.Finalizada(Driver.Pendencia("DeviceDateTime", new JsonObject { ["ManagerDeviceId"] = 1 })));
                Assert.Equal(-180, Driver.Leitor.Gmt);
                Driver.Esperar(() => Recebidos("settime", desde) == 2);
                Assert.InRange((leitor.Relogio - DateTime.UtcNow).TotalMinutes, -181, -179);
            }
            finally
            {
                Driver.Plataforma.Dados["areas"] = areas;
            }

            await Driver.Desconectar(leitor);
            // Once the reader is gone the pendency is reported through pendency/update, so
            // Finalizada returns false.
            Assert.False(Driver.Finalizada(Driver.Pendencia("DeviceDateTime", new JsonObject { ["ManagerDeviceId"] = 1 })));
        }

        [Fact]
        public async Task LeitorBloqueadoEDesbloqueado()
        {
            Assert.True(Driver.Finalizada(Driver.Pendencia("BlockDevice", new JsonObject { ["DeviceId"] = 1 })));
            Assert.True(Driver.Finalizada(Driver.Pendencia("UnblockDevice", new JsonObject { ["ManagerDeviceId"] = 1, ["DeviceId"] = 1 })));
            Driver.Esperar(() => Recebidos("disabledevice", 0) == 1 && Recebidos("enabledevice", 0) == 1);
            // Comparing first indexes checks that the unblock reached the reader after the block.
            Assert.True(leitor.Recebidos.FindIndex(m => (string?)m["cmd"] == "disabledevice") < leitor.Recebidos.FindIndex(m => (string?)m["cmd"] == "enabledevice"));

            await Driver.Desconectar(leitor);
            // Blocking an offline reader does not succeed.
            Assert.False(Driver.Finalizada(Driver.Pendencia("BlockDevice", new JsonObject { ["DeviceId"] = 1 })));
        }

        [Fact]
        public async Task EmergenciaMantemAPortaLiberadaAteSerDesativada()
        {
            int desde = leitor.Recebidos.Count;
            Assert.True(Driver.Finalizada(Driver.Pendencia("SetDeviceEmergency", new JsonObject())));
            var liberacao = leitor.Recebidos.Skip(desde).First(m => (string?)m["cmd"] == "setdevinfo");
            // Emergency sends a setdevinfo with door_opentime 99, and within 3 s the door is
            // released twice.
            Assert.Equal(99, (int)liberacao["door_opentime"]!);
            await Task.Delay(3000);
            // A door reader is released again only once a minute.
            Assert.Equal(2, Recebidos("opendoor", desde));

            Assert.True(Driver.Finalizada(Driver.Pendencia("UnsetDeviceEmergency", new JsonObject())));
            // The configuration is restored: the door time of TEMPO_PORTA again.
            Driver.Esperar(() => Recebidos("setdevlock", desde) == 1 && (int)leitor.Recebidos.Last(m => (string?)m["cmd"] == "setdevinfo")["door_opentime"]! == 5);

            // TIPO 7 changes the release pace: at least four opendoor commands are awaited within
            // the default 15 s, and TIPO 8 is restored afterwards.
            Tipo("7");
            try
            {
                desde = leitor.Recebidos.Count;
                Assert.True(Driver.Finalizada(Driver.Pendencia("SetDeviceEmergency", new JsonObject())));
                Driver.Esperar(() => Recebidos("opendoor", desde) >= 4);
                Assert.True(Driver.Finalizada(Driver.Pendencia("UnsetDeviceEmergency", new JsonObject())));
                // The pause lets a release already under way arrive before the count is taken; an
                // unchanged count 2 s later shows the releases stopped.
                await Task.Delay(300);
                var liberacoes = Recebidos("opendoor", desde);
                await Task.Delay(2000);
                Assert.Equal(liberacoes, Recebidos("opendoor", desde));
            }
            finally
            {
                Tipo("8");
            }
        }

        [Fact]
        public void ColetaPorDataEPorNsr()
        {
            // Twelve records are stored today from 08:00, one minute apart, with cards 20000 to
            // 20011, plus card 20099 three days back.
            var hoje = DateTime.Today.AddHours(8);
            for (int i = 0; i < 12; i++)
                leitor.GuardarRegistro(20000 + i, hoje.AddMinutes(i));
            leitor.GuardarRegistro(20099, hoje.AddDays(-3));
            int desde = Driver.Plataforma.Recebidos.Count;

            var porData = Driver.Pendencia("collectEvent", new JsonObject
            {
                ["managerDeviceId"] = 1, ["initialDate"] = hoje.Date.ToString("s"), ["finalDate"] = hoje.Date.ToString("s"), ["initialNSR"] = 0, ["finalNSR"] = 0,
            });
            Assert.True(Driver.Finalizada(porData));
            var acessos = Driver.Postados("notify/person/access", desde).SelectMany(c => JsonNode.Parse(c)!.AsArray()).ToList();
            // A date range of today only returns the twelve, in card order, all OFFLINE, and they
            // arrive split across two posts.
            Assert.Equal(12, acessos.Count);
            Assert.All(acessos, a => Assert.Equal("OFFLINE", (string?)a!["status"]));
            Assert.Equal(Enumerable.Range(20000, 12).Select(i => (long)i), acessos.Select(a => (long)a!["cardId"]!));
            Assert.Equal(2, Driver.Postados("notify/person/access", desde).Count);

            desde = Driver.Plataforma.Recebidos.Count;
            Assert.True(Driver.Finalizada(Driver.Pendencia("collectEvent", new JsonObject
            {
                ["managerDeviceId"] = 1, ["initialDate"] = hoje.Date.ToString("s"), ["finalDate"] = hoje.Date.ToString("s"), ["initialNSR"] = 3, ["finalNSR"] = 5,
            })));
            var porNsr = Driver.Postados("notify/person/access", desde).SelectMany(c => JsonNode.Parse(c)!.AsArray()).Select(a => (long)a!["cardId"]!);
            // NSR 3 to 5 picks the third to fifth records stored, inclusive at both ends: cards
            // 20002, 20003 and 20004.
            Assert.Equal(new long[] { 20002, 20003, 20004 }, porNsr);
        }
    }
}
