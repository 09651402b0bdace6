using System.Diagnostics;
using System.Text.Json.Nodes;
using DriverFaceService.Servico.BI.Entidade;
using DriverFaceService.Servico.Online;
using LeitorStub;
using PlataformaStub;

namespace DriverFaceTests
{
    /// <summary>
    /// The driver as the program runs it, started once for the test run in this process against
    /// the platform stand-in; readers dial in from 127.0.0.1, so they all are device 1.
    /// </summary>
    public static class Driver
    {
        public static readonly Plataforma Plataforma;

        static Driver()
        {
            Ambiente.Preparar();
            Plataforma = Plataforma.Iniciar(Ambiente.PortaPlataforma, Path.Combine(AppContext.BaseDirectory, "data.json"));
            // The singleton is built here, before any other thread asks for it.
            var maquina = OnlineControllerFace.GetInstance();
            _ = Task.Run(() => maquina.IniciarMaquina());
            Esperar(() => OnlineControllerFace.GetInstance().Leitores.Any(l => l.Id == 1) && Postados("driver/status").Any(), 30);
        }

        public static void Preparar()
        {
        }

        public static LeitorFacial Leitor => OnlineControllerFace.GetInstance().Leitores.First(l => l.Id == 1);

        public static List<string> Postados(string caminho, int desde = 0)
        {
            return Plataforma.Recebidos.Skip(desde).Where(r => r.Caminho == caminho).Select(r => r.Corpo).ToList();
        }

        public static void Esperar(Func<bool> condicao, int segundos = 15)
        {
            var relogio = Stopwatch.StartNew();
            while (!condicao())
            {
                Assert.True(relogio.Elapsed.TotalSeconds < segundos, "A condição esperada não ocorreu a tempo");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A reader dialled in and registered: online posted and its configuration received.
        /// </summary>
        public static async Task<Leitor> ConectarLeitor(string serial = "FACE0001")
        {
            int desde = Plataforma.Recebidos.Count;
            var leitor = await LeitorStub.Leitor.Conectar(Ambiente.PortaLeitor, serial);
            Esperar(() => Postados("notify/device/event", desde).Any(c => c.Contains("DEVICE_ONLINE"))
                && leitor.Recebidos.Any(m => (string?)m["cmd"] == "setdevinfo"));
            return leitor;
        }

        /// <summary>
        /// Drops the reader and waits for the driver to post it offline.
        /// </summary>
        public static async Task Desconectar(Leitor leitor)
        {
            int desde = Plataforma.Recebidos.Count;
            await leitor.Fechar();
            Esperar(() => Postados("notify/device/event", desde).Any(c => c.Contains("DEVICE_OFFLINE")));
        }

        public static int Pendencia(string lista, JsonObject item, long dispositivo = 1)
        {
            return Plataforma.AdicionarPendencia(dispositivo, lista, item);
        }

        /// <summary>
        /// Waits for the pendency to be finalized and tells whether it succeeded.
        /// </summary>
        public static bool Finalizada(int pendencia, int segundos = 20)
        {
            var id = $"\"pendencyId\":{pendencia}";
            bool Contem(string corpo) => corpo.Contains(id + ",") || corpo.Contains(id + "}");
            Esperar(() => Postados("pendency/success").Concat(Postados("pendency/update")).Any(Contem), segundos);
            return Postados("pendency/success").Any(Contem);
        }

        /// <summary>
        /// Empties the people, cards and commands the driver keeps, for a test that starts clean.
        /// </summary>
        public static void LimparBanco()
        {
            using var banco = new System.Data.SQLite.SQLiteConnection($"Data Source={Ambiente.Banco}");
            banco.Open();
            using var comando = banco.CreateCommand();
            comando.CommandText = "DELETE FROM PessoaLeitorFacial; DELETE FROM Comandos; DELETE FROM CartaoLeitorFacial;";
            comando.ExecuteNonQuery();
        }

        public static long Contar(string tabela)
        {
            using var banco = new System.Data.SQLite.SQLiteConnection($"Data Source={Ambiente.Banco}");
            banco.Open();
            using var comando = banco.CreateCommand();
            comando.CommandText = $"SELECT COUNT(*) FROM {tabela}";
            return (long)comando.ExecuteScalar()!;
        }

        public static JsonArray Cartoes(params (string Numero, string Tecnologia)[] cartoes)
        {
            return new JsonArray(cartoes.Select(c => (JsonNode)new JsonObject { ["cardNumber"] = c.Numero, ["cardTechnology"] = c.Tecnologia }).ToArray());
        }
    }
}
