/*
 * Builds one install folder per test process at module load: a JSON file holding the driver's
 * settings under the registry key path, named by DRIVERFACE_REGISTRY, a SQLite database created
 * from the schema script beside the tests, and the database settings given to ConexaoDao. The
 * static constructor does the work; the empty Preparar is a module initializer, and calling it
 * forces that constructor to run first. Tests run one at a time because they share this driver
 * state.
 */
using System.Data.SQLite;
using System.Text.Json;
using DriverFaceService.DA;
using DriverFaceService.Provedor.Entidade;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverFaceTests
{
    /// <summary>
    /// One install folder for the whole test run: the settings in a registry file, the database
    /// made from the shipped schema and the log folder. The driver's singletons read it once.
    /// </summary>
    public static class Ambiente
    {
        public const int PortaPlataforma = 17790;
        public const int PortaLeitor = 17792;
        /// <summary>
        /// The process id in the name keeps two runs on one machine from sharing files.
        /// </summary>
        public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "driverface-testes-" + Environment.ProcessId);
        public static readonly string Banco = Path.Combine(Pasta, "DB", "DriverFaceBrimeno.db");
        public const string Chave = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeno\DriverFacialSeniorX";

        static Ambiente()
        {
            Directory.CreateDirectory(Path.Combine(Pasta, "DB"));
            Environment.SetEnvironmentVariable("DRIVERFACE_REGISTRY", Path.Combine(Pasta, "registry.json"));
            var valores = new Dictionary<string, object>
            {
                ["Projeto"] = 1,
                ["LogCaminho"] = Path.Combine(Pasta, "Logs"),
                ["CaminhoInstalacao"] = Pasta,
                ["PortaLeitor"] = PortaLeitor,
                ["TempoComunicacaoInicial"] = 2000,
                ["DriverKey"] = "driver-teste",
                ["PartnerKey"] = "partner-teste",
                ["UrlDBSenior"] = $"http://127.0.0.1:{PortaPlataforma}/",
                ["UrlWebSocket"] = $"ws://127.0.0.1:{PortaPlataforma}/websocket/pendency",
            };
            File.WriteAllText(Path.Combine(Pasta, "registry.json"), JsonSerializer.Serialize(new Dictionary<string, object> { [Chave] = valores }));
            CriarBanco(Banco);
            // The database settings reach ConexaoDao's instance here, at module load.
            ConexaoDao.GetInstance(new Conexao { NomeBanco = Banco, Usuario = "", Senha = "", TipoBanco = 1 });
        }

        /// <summary>
        /// Runs before any test, so the driver's singletons never read other settings.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Preparar()
        {
        }

        public static void CriarBanco(string arquivo)
        {
            using var conexao = new SQLiteConnection($"Data Source={arquivo}");
            conexao.Open();
            using var comando = conexao.CreateCommand();
            // The whole schema script runs as one command; a missing script makes the static
            // constructor throw.
            comando.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DB", "DriverFaceBrimeno.sql"));
            comando.ExecuteNonQuery();
        }
    }
}
