/*
 * Declares the storage operations the face-reader service uses: listing readers and clearing their
 * faces, queuing and removing registration commands, enrolling people and cards per reader, and
 * loading general configuration. DriverFaceBrimenoSqlite implements it on SQLite, where queued
 * commands key users by card number and most other methods key by reader id.
 */
using DriverFaceService.Facial.BI.Entidade;

namespace DriverFaceService.DA
{
    public interface ISistema
    {
        void ExcluirFaces(Servico.BI.Entidade.LeitorFacial leitor);
        List<Servico.BI.Entidade.LeitorFacial> Leitores(long id);
        List<Servico.BI.Entidade.LeitorFacial> Leitores();
        List<DriverFaceCadastro> ListarComandosCadastros(long idLeitor);
        void ExcluirComandoCadastro(long idLeitor, long idComando);
        bool CarregarConfiguracoesGerais(RegistroDriverFace.RegistroConf registro);
        RegistroDriverFace.RegistroConf CarregarNomeMaquinaServidor(RegistroDriverFace.RegistroConf registro);
        bool InserirComando(Servico.BI.Entidade.LeitorFacial leitor, DriverFaceBrimeno.Entity.Person person, int tipoComando, bool wiegand);
        bool RegistraPessoa(long idLeitorFacial, DriverFaceBrimeno.Entity.Person person);
        DriverFaceBrimeno.Entity.Person BuscarPessoaCadastrada(long personId, long idLeitor);
        void InserirCartao(long id, int ownerId, long cardNumber, string name);
        void ExcluirCartao(long id);
        List<DriverFaceBrimeno.Entity.Person> BuscarPessoasSemFoto(long id, int limit);
    }
}
