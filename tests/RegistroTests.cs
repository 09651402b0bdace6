/*
 * Tests of the settings library. ComArquivo gives each test a new JSON file, named with a GUID,
 * that starts with an empty HKEY_LOCAL_MACHINE\SOFTWARE. It points DRIVERFACE_REGISTRY at that
 * file and restores the earlier value afterwards. Settings are written with GravaRegistro and read
 * back with VerificaRegistro("Brimeno"). Projects 1 and 2 fill different groups of settings.
 */
using System.Text.Json;
using RegistroDriverFace;
using RegistroDriverFace.Entidade;

namespace DriverFaceTests
{
    /// <summary>
    /// The settings library against the registry stand-in, on a scratch settings file.
    /// </summary>
    public class RegistroTests
    {
        private static void ComArquivo(Action<string> teste)
        {
            // If the earlier value was null, setting it back to null removes the variable again.
            var anterior = Environment.GetEnvironmentVariable("DRIVERFACE_REGISTRY");
            var arquivo = Path.Combine(Ambiente.Pasta, "registro-" + Guid.NewGuid() + ".json");
            File.WriteAllText(arquivo, @"{ ""HKEY_LOCAL_MACHINE\\SOFTWARE"": {} }");
            Environment.SetEnvironmentVariable("DRIVERFACE_REGISTRY", arquivo);
            try
            {
                teste(arquivo);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRIVERFACE_REGISTRY", anterior);
            }
        }

        [Fact]
        public void GravaELeOProjetoDaSenior()
        {
            ComArquivo(arquivo =>
            {
                Assert.True(new AcessaRegistro().GravaRegistro(new RegistroConf
                {
                    Projeto = 1, LogCaminho = "/var/log/driver", CaminhoInstalacao = "/opt/driver", TempoComunicacaoInicial = 4000,
                    PortaLeitor = new Porta(7792), DriverKey = "dk", PartnerKey = "pk", UrlDBSenior = "http://127.0.0.1:7790", UrlWebSocket = "ws://127.0.0.1:7790/ws",
                }));

                var lido = AcessaRegistro.VerificaRegistro("Brimeno");
                // UrlDBSenior is written without a trailing slash and read back with one.
                Assert.Equal((1, 4000, 7792, "dk", "pk", "http://127.0.0.1:7790/", "ws://127.0.0.1:7790/ws", "/opt/driver", "/var/log/driver"),
                    (lido.Projeto, lido.TempoComunicacaoInicial, lido.PortaLeitor.Valor, lido.DriverKey, lido.PartnerKey, (string)lido.UrlDBSenior, lido.UrlWebSocket, lido.CaminhoInstalacao, lido.LogCaminho));
                // Project 1 leaves the server IP unset, so it reads back as null.
                Assert.Null(lido.IpServidorSenior);
            });
        }

        [Fact]
        public void GravaELeOProjetoDeRondaEAtualizaOIntervalo()
        {
            ComArquivo(arquivo =>
            {
                new AcessaRegistro().GravaRegistro(new RegistroConf
                {
                    Projeto = 2, LogCaminho = "logs", CaminhoInstalacao = "inst", PortaLeitor = new Porta(7792),
                    IpServidorSenior = new IpEndereco("127.0.0.1"), PortaServidorSenior = new Porta(8088),
                    IpComunicacaoSenior = new IpEndereco("127.0.0.2"), PortaComunicacaoSenior = new Porta(8089), CodigoDriverSenior = 42,
                });

                var lido = AcessaRegistro.VerificaRegistro("Brimeno");
                Assert.Equal((2, "127.0.0.1", 8088, "127.0.0.2", 8089, 42), (lido.Projeto, lido.IpServidorSenior.Valor, lido.PortaServidorSenior.Valor,
                    lido.IpComunicacaoSenior.Valor, lido.PortaComunicacaoSenior.Valor, lido.CodigoDriverSenior));
                // For project 2 the DriverKey reads back as an empty string, while with no key at
                // all it is null, as the test below shows.
                Assert.Equal("", lido.DriverKey);

                AcessaRegistro.AtualizaIntervaloSincronizacao(@"SOFTWARE\Brimeno\DriverFacialSeniorX", 25);
                // The interval is checked in the raw file under Ambiente.Chave, because the update
                // writes straight to the file.
                var valores = JsonDocument.Parse(File.ReadAllText(arquivo)).RootElement.GetProperty(Ambiente.Chave);
                Assert.Equal(25, valores.GetProperty("IntervaloSincronizacao").GetInt32());
            });
        }

        [Fact]
        public void SemAChaveNadaELido()
        {
            // With no key in the file, Projeto reads as 0 and DriverKey as null.
            ComArquivo(arquivo => Assert.Equal((0, null), (AcessaRegistro.VerificaRegistro("Brimeno").Projeto, AcessaRegistro.VerificaRegistro("Brimeno").DriverKey)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("127.0.0")]
        [InlineData("300.1.1.1")]
        public void IpInvalidoERecusado(string ip)
        {
            // The cases are an empty string, only three octets, and an octet above 255.
            Assert.ThrowsAny<Exception>(() => new IpEndereco(ip));
        }

        [Fact]
        public void PortaForaDaFaixaERecusada()
        {
            // Port 1023 falls outside the accepted range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Porta(1023));
        }
    }
}
