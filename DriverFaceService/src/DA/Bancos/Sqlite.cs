/*
 * Opens SQLite connections and creates SQLite commands and parameters behind the IProvider
 * abstraction, so data-access code can work with the general DbConnection, DbCommand and
 * DbParameter types. Conexao either returns an open connection or reports failure through the ref
 * error code and a null result. TestarConexao builds on Conexao by opening one connection and
 * closing it again. Comando casts its connection back to SQLiteConnection, so it accepts only
 * connections of that type.
 */
using DriverFaceService.Servico;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace DriverFaceService.DA.Bancos
{
    internal class Sqlite : IProvider
    {
        public DbConnection Conexao(string local, string nomeBanco, string usuario, string senha, string caminho, ref int erro)
        {
            try
            {
                // The data source is nomeBanco. failifmissing=True makes Open fail when the file
                // does not exist instead of creating an empty database, and pooling=False gives
                // each call its own fresh connection.
                var conexao = string.Format(@"read only=False;
                                                    synchronous=Full;
                                                    data source={0};
                                                    default timeout=10000;
                                                    pooling=False;
                                                    failifmissing=True;
                                                    version=3;
                                                    journal mode=Default", nomeBanco);
                SQLiteConnection sqlConexao = new SQLiteConnection(conexao);
                sqlConexao.Open();

                return sqlConexao;
            }
            catch (SQLiteException ex)
            {
                // Only SQLiteException is handled here: it is logged, its ErrorCode is copied to
                // erro and null is returned, while any other exception reaches the caller.
                Utils.Erro(ex, "");
                erro = ex.ErrorCode;
                return null;
            }
        }
        public DbCommand Comando(string query, DbConnection conexao)
        {
            return new SQLiteCommand(query, (SQLiteConnection)conexao);
        }
        public DbParameter Parametro(string parameterName, object value)
        {
            return new SQLiteParameter(parameterName, value);
        }
        public DbParameter ParametroDateTime(string parameterName, object value)
        {
            // The type is set explicitly so the value is bound as DateTime instead of having its
            // type inferred from the object.
            return new SQLiteParameter(parameterName, DbType.DateTime)
            {
                Value = value
            };
        }
        public bool TestarConexao(string local, string nomeBanco, string usuario, string senha, string caminho, ref int erroConexao)
        {
            try
            {
                using (var con = (SQLiteConnection)Conexao(local, nomeBanco, usuario, senha, caminho, ref erroConexao))
                {
                    if (con != null)
                    {
                        // The result is true only when the opened connection reports Open; a null
                        // connection from a failed Conexao yields false, with erroConexao already
                        // set.
                        if (con.State == ConnectionState.Open)
                        {
                            con.Close();
                            con.Dispose();
                            return true;
                        }
                        else
                        {
                            con.Close();
                            con.Dispose();
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that carries only the message, so the original
                // exception type and stack trace are not passed on.
                throw new Exception(ex.Message);
            }
        }
    }
}
