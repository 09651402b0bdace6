/*
 * Subclasses call ExecuteNonQuery or ExecuteReader, each opening a fresh connection through
 * ConexaoDao's instance. That instance must be loaded with GetInstance(conexao) first, or the call
 * throws InvalidOperationException. ExecuteNonQuery disposes command and connection before
 * returning, while ExecuteReader passes ownership of the connection to the caller through the
 * reader. The ValidarDado helpers turn null or DBNull into 0, an empty string or false.
 */
using System.Data;
using System.Data.Common;

namespace DriverFaceService.DA
{
    /// <summary>
    /// Base of the data classes: runs SQL on the database ConexaoDao holds, one connection per
    /// call, and reads column values that may be NULL.
    /// </summary>
    public abstract class AcessoBanco
    {
        protected string querySql;

        protected int ExecuteNonQuery(string sql, List<DbParameter> parameters = null)
        {
            using DbConnection conexao = ConexaoDao.GetInstance().AbrirConexao();
            using DbCommand comando = ConexaoDao.GetInstance().Provider.Comando(sql, conexao);
            if (parameters != null)
                comando.Parameters.AddRange(parameters.ToArray());
            // Returns the number of rows affected, as reported by the provider.
            return comando.ExecuteNonQuery();
        }

        /// <summary>
        /// The connection closes when the reader is disposed.
        /// </summary>
        protected DbDataReader ExecuteReader(string sql, List<DbParameter> parameters = null)
        {
            // Not in a using block, because the connection must stay open while the caller reads.
            DbConnection conexao = ConexaoDao.GetInstance().AbrirConexao();
            try
            {
                DbCommand comando = ConexaoDao.GetInstance().Provider.Comando(sql, conexao);
                if (parameters != null)
                    comando.Parameters.AddRange(parameters.ToArray());
                // The caller must dispose the reader; until then the connection stays open.
                return comando.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // When building or running the command fails, the connection is disposed before
                // the exception is rethrown.
                conexao.Dispose();
                throw;
            }
        }

        protected static int ValidarDadoInt(object valor)
        {
            // Convert.ToInt32 throws on a non-numeric string or a value out of range, such as a
            // long of 3000000000.
            return valor == null || valor is DBNull ? 0 : Convert.ToInt32(valor);
        }

        protected static long ValidarDadoInt64(object valor)
        {
            return valor == null || valor is DBNull ? 0 : Convert.ToInt64(valor);
        }

        protected static string ValidarDadoString(object valor)
        {
            return valor == null || valor is DBNull ? "" : valor.ToString();
        }

        protected static bool ValidarDadoBool(object valor)
        {
            // Numbers count as true when non-zero; strings are accepted by Convert.ToBoolean only
            // as "True" or "False", so a string "1" throws FormatException.
            return valor != null && valor is not DBNull && Convert.ToBoolean(valor);
        }
    }
}
