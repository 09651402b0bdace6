/*
 * Runs DriverFaceBrimenoSqlite's reader, person and command SQL against the database Ambiente
 * builds at module load, using ids 901 and 902 so reader 1 of the running driver is not touched.
 */
using DriverFaceBrimeno.Entity;
using DriverFaceService.DA;
using DriverFaceService.Servico.BI.Entidade;

namespace DriverFaceTests
{
    /// <summary>
    /// The shipped schema against the reader, person and command SQL of DriverFaceBrimenoSqlite.
    /// </summary>
    public class BancoTests
    {
        [Fact]
        public void LeitorInseridoAtualizadoListadoEExcluido()
        {
            var banco = new DriverFaceBrimenoSqlite();
            var device = new Device { Id = 901, SerialNumber = "SN901", NetworkIdentification = "10.9.0.1", Gmt = -180, UserName = "admin", Password = "4321" };
            // The reader is read back through Leitores, whose fields carry the device values under
            // other names.
            banco.RegistraLeitores(device, false);

            var lido = banco.Leitores().Single(l => l.Id == 901);
            Assert.Equal(("SN901", "10.9.0.1", -180, false, "admin"), (lido.NumeroSerial, lido.Ip, lido.Gmt, lido.Sincronizado, lido.UsuarioAdmin));

            device.Gmt = 60;
            device.Sincronized = true;
            device.Password = "12ab";
            banco.AtualizaLeitor(device);
            // After AtualizaLeitor the new Gmt and the synchronized flag come back from the same
            // query.
            lido = banco.Leitores().Single(l => l.Id == 901);
            Assert.Equal((60, true, "123456"), (lido.Gmt, lido.Sincronizado, lido.SenhaAdmin));

            banco.DeletaLeitor(901);
            Assert.DoesNotContain(banco.Leitores(), l => l.Id == 901);
        }

        [Fact]
        public void PessoaGuardadaEComandoListado()
        {
            var banco = new DriverFaceBrimenoSqlite();
            var leitor = new LeitorFacial { Id = 902 };
            var pessoa = new Person { personId = 77, name = "Ana Sá", photoUrl = "http://127.0.0.1/77.jpg", card = new Card { cardNumber = "12345678" } };

            Assert.True(banco.RegistraPessoa(902, pessoa));
            Assert.Equal("Ana Sá", banco.BuscarPessoaCadastrada(77, 902).name);
            Assert.True(banco.InserirComando(leitor, pessoa, 1, false));

            var comando = banco.ListarComandosCadastros(902).Single();
            // The expected tuple fixes how a command is built from the person: the user id is the
            // card number as a long, the card field is a different string, the name drops its
            // accented letter, and TemFoto is true for this person with a photo URL.
            Assert.Equal((1, 12345678L, "8106606", "Ana S", "http://127.0.0.1/77.jpg", true), (comando.IdTipoComando, comando.IdUsuario, comando.Cartao, comando.Nome, comando.urlPhoto, comando.TemFoto));

            banco.ExcluirComandoCadastro(902, comando.Id);
            Assert.Empty(banco.ListarComandosCadastros(902));
        }
    }
}
