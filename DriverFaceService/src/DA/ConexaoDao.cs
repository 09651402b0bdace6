using System.Data.Common;
using DriverFaceService.DA.Bancos;
using DriverFaceService.Provedor.Entidade;

namespace DriverFaceService.DA
{
    /// <summary>
    /// Holds the database the service works on and the provider of its engine.
    /// </summary>
    public class ConexaoDao
    {
        private static ConexaoDao instancia;

        private readonly Conexao conexao;
        private readonly IProvider provider;

        private ConexaoDao(Conexao conexao)
        {
            this.conexao = conexao;
            provider = conexao.TipoBanco switch
            {
                1 => new Sqlite(),
                _ => throw new NotSupportedException($"Tipo de banco {conexao.TipoBanco} não suportado")
            };
        }

        /// <summary>
        /// Throws FileNotFoundException when the database file is not there.
        /// </summary>
        public static ConexaoDao GetInstance(Conexao conexao)
        {
            if (!File.Exists(conexao.NomeBanco))
                throw new FileNotFoundException("Banco de dados não encontrado: " + conexao.NomeBanco, conexao.NomeBanco);
            instancia = new ConexaoDao(conexao);
            return instancia;
        }

        public static ConexaoDao GetInstance()
        {
            return instancia ?? throw new InvalidOperationException("Conexão com o banco de dados não carregada");
        }

        public bool ConexaoAtiva()
        {
            int erro = 0;
            return provider.TestarConexao("", conexao.NomeBanco, conexao.Usuario, conexao.Senha, "", ref erro);
        }

        internal IProvider Provider => provider;

        /// <summary>
        /// An open connection; throws when the database cannot be opened.
        /// </summary>
        internal DbConnection AbrirConexao()
        {
            int erro = 0;
            return provider.Conexao("", conexao.NomeBanco, conexao.Usuario, conexao.Senha, "", ref erro)
                ?? throw new InvalidOperationException($"Não foi possível abrir o banco de dados (erro {erro})");
        }
    }
}
