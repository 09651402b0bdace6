namespace DriverFaceService.Provedor.Entidade
{
    /// <summary>
    /// Where the database is and how to reach it; TipoBanco 1 is SQLite.
    /// </summary>
    public class Conexao
    {
        public string NomeBanco { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public int TipoBanco { get; set; }
    }
}
