/*
 * Abstracts the database provider: opening and testing connections from name and credentials, and
 * building commands and parameters for an open connection. Sqlite implements it with
 * System.Data.SQLite.
 */
using System.Data.Common;
namespace DriverFaceService.DA
{
    internal interface IProvider
    {
        DbConnection Conexao(string local, string nomeBanco, string usuario, string senha, string caminho, ref int erro);
        DbCommand Comando(string query, DbConnection conexao);
        DbParameter Parametro(string parameterName, object value);
        DbParameter ParametroDateTime(string parameterName, object value);
        bool TestarConexao(string local, string nomeBanco, string usuario, string senha, string caminho, ref int erroConexao);
    }
}
