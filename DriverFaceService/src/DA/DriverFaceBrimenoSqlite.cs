/*
 * Stores face-reader data in SQLite: readers in LeitorFacial, people enrolled per reader in
 * PessoaLeitorFacial, queued registration commands in Comandos and reader cards in
 * CartaoLeitorFacial. AtualizaLeitor counts the reader's row to choose between UpdateDevice and
 * RegistraLeitores, and both first blank a non-empty serial on any row already holding it, so that
 * serial ends up on one row. InserirComando queues commands that ListarComandosCadastros reads
 * back and ExcluirComandoCadastro removes one at a time. Many methods log through
 * DriverFaceBrimeno.Utils and return false, null or nothing on error, while the command,
 * face-check, user-lookup and card-search queries let exceptions reach the caller.
 */
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using DriverFaceService.Facial.BI.Entidade;
using DriverFaceService.Provedor;
using DriverFaceService.Servico;
using DriverFaceService.Servico.BI.Entidade;
using DriverFaceBrimeno.Entity;
using WebSocketSharp;
using static DriverFaceService.Servico.ConfiguracoesGerais;

namespace DriverFaceService.DA
{
    public class DriverFaceBrimenoSqlite : AcessoBanco, ISistema
    {
        #region IDriverFaceBrimeno
        /// <summary>
        /// Inserts a new LeitorFacial row with Status 'False'; failures are logged and swallowed,
        /// so the caller cannot tell whether the row was written.
        /// </summary>
        public void RegistraLeitores(DriverFaceBrimeno.Entity.Device device, bool sincronizado)
        {
            try
            {
                // The admin columns are added only when both user name and password are non-empty;
                // otherwise the INSERT leaves them out entirely.
                string colunasAdmin = "";
                string valoresAdmin = "";
                List<DbParameter> parametros = new List<DbParameter>();
                if (!string.IsNullOrEmpty(device.UserName) && !string.IsNullOrEmpty(device.Password))
                {
                    colunasAdmin = ", UsuarioAdmin, SenhaAdmin";
                    valoresAdmin = ", @UsuarioAdmin, @SenhaAdmin";
                    parametros.Add(new System.Data.SQLite.SQLiteParameter("@UsuarioAdmin", device.UserName));
                    parametros.Add(new System.Data.SQLite.SQLiteParameter("@SenhaAdmin", device.Password));
                }

                if (device.SerialNumber != null)
                {
                    // Clears serial and description on every existing row that has this serial
                    // before inserting, so the new row is the only one carrying it; a null or
                    // empty serial skips this step.
                    if (!device.SerialNumber.Equals(string.Empty))
                    {
                        ExecuteNonQuery("UPDATE LeitorFacial SET NumeroSerial = '', Descricao = '' " +
                            "WHERE NumeroSerial = @NumeroSerial;",
                            new List<DbParameter> { new System.Data.SQLite.SQLiteParameter("@NumeroSerial", device.SerialNumber) });
                    }
                }

                // Id and Gmt are written into the SQL text, and sincronizado becomes its bool text
                // in quotes. For example, Id 5, Gmt -3 and sincronizado true give VALUES (5,
                // @NumeroSerial, @Ip, 'False', 'True', -3).
                var query = string.Concat("INSERT INTO LeitorFacial(IdLeitorFacial, NumeroSerial, Ip, Status, Sincronizado, Gmt ", colunasAdmin, ") " +
                   "VALUES (",
                       device.Id, ", ",
                       "@NumeroSerial, ",
                       "@Ip, ",
                       "'False', ",
                       "'", sincronizado, "', ",
                       device.Gmt, valoresAdmin, ")");
                // A null serial or IP is stored as an empty string.
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@NumeroSerial", device.SerialNumber ?? ""));
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@Ip", device.NetworkIdentification ?? ""));
                base.ExecuteNonQuery(query, parametros);
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao registrar o leitor [{device.Id}] na base DriverFaceBrimeno", device.Id.ToString());
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar registrar o leitor [{device.Id}]. [DriverFaceBrimenoSqlite/RegistraLeitores]", device.Id.ToString());
            }
        }

        public void DeletaLeitor(long idLeitor)
        {
            try
            {
                // Removes only the LeitorFacial row; errors are logged and not rethrown.
                ExecuteNonQuery($"DELETE FROM LeitorFacial WHERE IdLeitorFacial = {idLeitor}");
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao deletar o leitor [{idLeitor}] da base DriverFaceBrimeno", idLeitor.ToString());
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar deletar o leitor [{idLeitor}]. [DriverFaceBrimenoSqlite/DeletaLeitor]", idLeitor.ToString());

            }
        }

        /// <summary>
        /// Inserts or updates a reader depending on whether its id already exists; any error,
        /// including one rethrown by UpdateDevice, is logged here and swallowed.
        /// </summary>
        public void AtualizaLeitor(DriverFaceBrimeno.Entity.Device device)
        {
            try
            {
                // COUNT(*) is an aggregate, so the query returns one row with Qnt 0 even when no
                // reader matches. SQLite returns the count as Int64, hence the cast to long.
                using (var dr = ExecuteReader($"SELECT COUNT(*) AS Qnt, UsuarioAdmin, SenhaAdmin FROM LeitorFacial WHERE idLeitorFacial = {device.Id}"))
                {
                    if (dr.Read())
                    {
                        if (((long)dr["Qnt"]) > 0)
                        {
                            string senha = string.Empty;
                            // The admin password kept on update must be digits only and at most 8
                            // characters, otherwise the default is used: '1234' stays, while
                            // '12a4', the 9-digit '123456789' and a null or empty password all
                            // become SENHA_ADMIN_PADRAO.
                            if (!device.Password.IsNullOrEmpty())
                            {
                                senha = device.Password;
                                var regex = new Regex("^[0-9]+$");
                                senha = regex.IsMatch(senha) ? senha : Constantes.SENHA_ADMIN_PADRAO;
                                senha = senha.Length > 8 ? Constantes.SENHA_ADMIN_PADRAO : senha;
                            }
                            else
                            {
                                senha = Constantes.SENHA_ADMIN_PADRAO;
                            }

                            UpdateDevice(device, senha);
                        }
                        else
                        {
                            // A new reader is registered as not synchronized, and its password
                            // goes to RegistraLeitores without the digit and length check above.
                            RegistraLeitores(device, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao tentar o atualizar [{device.Id}] da base DriverFaceBrimeno", device.Id.ToString());
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar atualizar o leitor [{device.Id}]. [DriverFaceBrimenoSqlite/AtualizaLeitor/device]", device.Id.ToString());
            }
        }

        /// <summary>
        /// Overwrites the reader row identified by device.Id; when SerialNumber is null,
        /// NumeroSerial and Descricao keep their stored values.
        /// </summary>
        private void UpdateDevice(DriverFaceBrimeno.Entity.Device device, string senha)
        {
            try
            {
                List<DbParameter> parametros = new List<DbParameter>();
                var stringSerialNumberUpdate = device.SerialNumber == null ? "" : "NumeroSerial = @NumeroSerial, Descricao = @Descricao, ";
                if (device.SerialNumber != null)
                {
                    parametros.Add(new System.Data.SQLite.SQLiteParameter("@NumeroSerial", device.SerialNumber));
                    parametros.Add(new System.Data.SQLite.SQLiteParameter("@Descricao", device.Description ?? ""));
                    // Blanks this serial on every row, including this reader's own, before the
                    // UPDATE below writes it back to this row only; an empty serial is written
                    // without this clearing.
                    if (!device.SerialNumber.Equals(string.Empty))
                    {
                        ExecuteNonQuery("UPDATE LeitorFacial SET NumeroSerial = '' , Descricao = '' " +
                         "WHERE NumeroSerial = @NumeroSerial;",
                         new List<DbParameter> { new System.Data.SQLite.SQLiteParameter("@NumeroSerial", device.SerialNumber) });
                    }
                }
                var query = $"UPDATE LeitorFacial SET " + stringSerialNumberUpdate +
                            $"Ip = @Ip, Status = @Status, " +
                            $"Sincronizado = @Sincronizado, Gmt = {device.Gmt}, " +
                            $"UsuarioAdmin = @UsuarioAdmin, " +
                            $"SenhaAdmin = @SenhaAdmin " +
                            $"WHERE idLeitorFacial = {device.Id};";
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@Ip", device.NetworkIdentification ?? ""));
                // Status and Sincronized are bound as their ToString text, so a true Sincronized
                // becomes 'True', the same text RegistraLeitores writes.
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@Status", $"{device.Status}"));
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@Sincronizado", $"{device.Sincronized}"));
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@UsuarioAdmin", device.UserName == null ? "" : device.UserName));
                // UsuarioAdmin and SenhaAdmin are always updated, as empty strings when absent, so
                // a device without credentials clears the stored ones.
                parametros.Add(new System.Data.SQLite.SQLiteParameter("@SenhaAdmin", string.IsNullOrEmpty(senha) ? "" : senha));

                ExecuteNonQuery(query, parametros);

            }
            catch (System.Exception)
            {
                // The rethrow keeps the stack trace, so the handler in AtualizaLeitor logs the
                // original error.
                throw;
            }
        }

        /// <summary>
        /// Copies a LeitorFacial into a Device and delegates to the Device overload. Errors inside
        /// that overload are logged there and never reach this catch.
        /// </summary>
        public void AtualizaLeitor(LeitorFacial leitor)
        {
            try
            {
                Device device = new Device
                {
                    Id = leitor.Id,
                    Description = leitor.Descricao,
                    SerialNumber = leitor.NumeroSerial,
                    NetworkIdentification = leitor.Ip,
                    Sincronized = leitor.Sincronizado,
                    Status = leitor.Status,
                    Gmt = leitor.Gmt,
                    UserName = leitor.UsuarioAdmin,
                    Password = leitor.SenhaAdmin

                };

                AtualizaLeitor(device);
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao deletar o atualizar [{leitor.Id}] da base DriverFaceBrimeno", leitor.Id.ToString());
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar atualizar o leitor [{leitor.Id}]. [DriverFaceBrimenoSqlite/AtualizaLeitor/leitor]", leitor.Id.ToString());
            }
        }

        /// <summary>
        /// Adds or updates the person for this reader, then returns true only when the stored row
        /// has both a photo URL and a card; any exception or missing row gives false.
        /// </summary>
        public bool RegistraPessoa(long idLeitorFacial, Person person)
        {
            try
            {
                using (var dr =
                    ExecuteReader(
                        $"SELECT COUNT(*) AS Qnt FROM PessoaLeitorFacial WHERE IdUsuario = {person.personId} AND idLeitorFacial = {idLeitorFacial}"))
                {
                    if (dr.Read())
                    {
                        // For a new person, card, name and photo URL are inserted, with null
                        // values stored as empty strings.
                        if (((long)dr["Qnt"]) <= 0)
                        {
                            ExecuteNonQuery(
                                $"INSERT INTO PessoaLeitorFacial(idLeitorFacial, idUsuario, cartao, nome, biometriaFacial) VALUES({idLeitorFacial}, {person.personId},@cartao,@nome,@biometriaFacial)",
                                new List<DbParameter>
                                {
                                    new System.Data.SQLite.SQLiteParameter("@cartao", person.card.cardNumber ?? ""),
                                    new System.Data.SQLite.SQLiteParameter("@nome", person.name ?? ""),
                                    new System.Data.SQLite.SQLiteParameter("@biometriaFacial", person.photoUrl ?? "")
                                });
                        }
                        else
                        {
                            string cartaoAInserir = "";
                            List<DbParameter> parametros = new List<DbParameter>();
                            // For an existing person the photo URL is never changed, and the card
                            // is overwritten only with a non-empty value.
                            if (!string.IsNullOrEmpty(person.card.cardNumber))
                            {
                                cartaoAInserir = ", cartao = @cartao";
                                parametros.Add(new System.Data.SQLite.SQLiteParameter("@cartao", person.card.cardNumber));
                            }
                            if (!person.name.IsNullOrEmpty())
                            {
                                parametros.Add(new System.Data.SQLite.SQLiteParameter("@nome", person.name));
                                // With a name, nome is updated together with the optional card
                                // clause.
                                ExecuteNonQuery($"UPDATE PessoaLeitorFacial SET nome = @nome  {cartaoAInserir} WHERE idUsuario = {person.personId} AND idLeitorFacial = {idLeitorFacial}", parametros);
                            }
                            else if (!cartaoAInserir.IsNullOrEmpty())
                            {
                                // Without a name only the card is set: TrimStart turns ', cartao =
                                // @cartao' into 'cartao = @cartao' so the SET clause starts
                                // correctly. With neither name nor card no UPDATE runs, but the
                                // log line below is still written.
                                ExecuteNonQuery($"UPDATE PessoaLeitorFacial SET {cartaoAInserir.TrimStart(',', ' ')} WHERE idUsuario = {person.personId} AND idLeitorFacial = {idLeitorFacial}", parametros);
                            }


                            new DriverFaceBrimeno.Utils().LogInfo($"O cadastro do usuário [id: {person.personId}] - '{person.name}' foi atualizado", idLeitorFacial.ToString());
                        }
                    }
                }
                using (var dr = ExecuteReader($"SELECT * FROM PessoaLeitorFacial WHERE IdUsuario = {person.personId} AND idLeitorFacial = {idLeitorFacial}"))
                {
                    if (dr.Read())
                    {
                        // Re-reads the row so the result reflects what is stored after the insert
                        // or update, not the incoming Person.
                        if (string.IsNullOrEmpty(dr["biometriaFacial"].ToString()) || string.IsNullOrEmpty(dr["cartao"].ToString()))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao tentar cadastrar a pessoa [id: {person.personId}] '{person.name}' na base DriverFaceBrimeno", "");
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar cadastrar a pessoa [id: {person.personId}] '{person.name}'. [DriverFaceBrimenoSqlite/RegistraPessoa]", "");
            }
            return false;
        }

        /// <summary>
        /// Returns null when the person is not enrolled on this reader or when reading fails, which
        /// is logged via Utils.Erro; NULL columns become 0 or empty strings.
        /// </summary>
        public Person BuscarPessoaCadastrada(long personId, long idLeitor)
        {
            try
            {
                Person person = null;
                using (var dr = base.ExecuteReader($"SELECT * FROM PessoaLeitorFacial WHERE IdUsuario = {personId} AND idLeitorFacial = {idLeitor}"))
                {
                    if (dr.Read())
                    {
                        person = new Person();
                        person.card = new Card();

                        person.personId = (dr.GetValue(dr.GetOrdinal("idUsuario")) == DBNull.Value ? 0 : dr.GetInt32(dr.GetOrdinal("idUsuario")));
                        person.name = (dr.GetValue(dr.GetOrdinal("nome")) == DBNull.Value ? "" : dr.GetString(dr.GetOrdinal("nome")));
                        // cartao is read with GetInt64 and returned as its decimal text.
                        person.card.cardNumber = (dr.GetValue(dr.GetOrdinal("cartao")) == DBNull.Value ? "" : dr.GetInt64(dr.GetOrdinal("cartao")).ToString());
                    }
                }
                return person;
            }
            catch (Exception e)
            {
                Utils.Erro(e, "");
                return null;
            }
        }

        /// <summary>
        /// Reports whether the reader has at least one selected face in FacesBase or
        /// FacesEquipamento; exceptions are not caught here.
        /// </summary>
        public bool ConfirmaCriaProcesso(LeitorFacial leitor, bool FacesBase)
        {
            // FacesBase compares Selecionado to the bare keyword True while FacesEquipamento
            // compares it to the text 'True', so each table's flag must be stored in that form to
            // be counted.
            string tabela = FacesBase ? "FacesBase" : "FacesEquipamento", quote = FacesBase ? "True" : "'True'";
            using (var dr = base.ExecuteReader($"SELECT COUNT(*) AS Qnt FROM {tabela} WHERE idLeitorFacial = {leitor.Id} AND Selecionado = {quote}"))
            {
                if (dr.Read())
                {
                    return ((long)dr["Qnt"]) > 0;
                }
            }
            return false;
        }
        /// <summary>
        /// Queues a registration command for the reader; returns false after logging when the
        /// insert or any conversion fails.
        /// </summary>
        public bool InserirComando(LeitorFacial leitor, Person person, int tipoComando, bool wiegand)
        {
            string sql = @"INSERT INTO Comandos
                            (idLeitorFacial,
                             IdTipoFacial,
                             idUsuario,
                             Cartao,
                             Nome,
                             Admin,
                             urlPhoto)
                        VALUES
                            (@IdLeitorFacial,
                             @IdTipoFacial,
                             @idUsuario,
                             @Cartao,
                             @Nome,
                             @Admin,
                             @urlPhoto)";
            try
            {
                List<DbParameter> parameters = new List<DbParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@IdLeitorFacial", leitor.Id));
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@IdTipoFacial", tipoComando));
                // idUsuario receives the card number, not personId, which is how
                // ListarComandosCadastros(idLeitor, cartao) finds the command again. A non-numeric
                // card throws here, and the method returns false.
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@idUsuario", Convert.ToInt64(person.card.cardNumber)));

                // The card is converted with ConvertWg26toWg10 when the caller asks for Wiegand,
                // when ValidaCartao accepts it, or when it has more than 10 characters; otherwise
                // it is stored unchanged.
                if (wiegand || Utils.ValidaCartao(person.card.cardNumber) || person.card.cardNumber.Length > 10)
                {
                    parameters.Add(new System.Data.SQLite.SQLiteParameter("@Cartao", Utils.ConvertWg26toWg10(person.card.cardNumber)));
                }
                else
                { parameters.Add(new System.Data.SQLite.SQLiteParameter("@Cartao", person.card.cardNumber)); }
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Nome", person.name));
                // Commands queued here are never admin.
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Admin", false));
                // ListarComandosCadastros decodes this column as UTF-8 bytes when reading it back.
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@urlPhoto", person.photoUrl));
                ExecuteNonQuery(sql, parameters);
                return true;
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Não foi possível inser", "");
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar inserir pessoa [{person.personId}] '{person.name}' na tabela Comandos. [DriverFaceBrimenoSqlite/CarregarComandoseSW]", "");
                return false;
            }
        }

        /// <summary>
        /// Always returns a Person with a non-null card, whose fields stay at their defaults when
        /// no row matches; reader exceptions are not caught.
        /// </summary>
        public Person ConsultarUsuario(int id, string cartao)
        {
            Person person = new Person { card = new Card() };
            string filtro = "";
            // An empty cartao searches by id; otherwise the search is by card, with single quotes
            // doubled so they stay inside the SQL literal. A null cartao produces cartao = '' and
            // matches rows with an empty card.
            if (cartao == "")
            {
                filtro = $"idUsuario = {id}";
            }
            else
            {
                filtro = "cartao = '" + cartao?.Replace("'", "''") + "'";
            }
            // Rows from any reader can match, and only the first row read is used.
            using (var dr = base.ExecuteReader("SELECT * FROM PessoaLeitorFacial WHERE " + filtro))
            {
                if (dr != null && dr.Read())
                {
                    person.personId = ValidarDadoInt(dr["IdUsuario"]);
                    person.card.cardNumber = ValidarDadoString(dr["cartao"]);
                    person.name = ValidarDadoString(dr["nome"]);
                    person.photoUrl = ValidarDadoString(dr["biometriaFacial"]);
                }
            }
            return person;
        }



        public void ExcluirFaces(LeitorFacial leitor)
        {
            try
            {
                // Deletes every FacesEquipamento row of the reader; errors are logged and
                // swallowed.
                ExecuteNonQuery(string.Format("DELETE FROM FacesEquipamento WHERE idLeitorFacial = {0};", leitor.Id));
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao excluir os usuários ", "");
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao excluir as pessoas relacionadas ao leitor [{leitor.Id}] da tabela FacesEquipamento. [DriverFaceBrimenoSqlite/ExcluirFaces]", "");
            }
        }

        /// <summary>
        /// Returns every reader with its stored fields except Status, an empty list when the table
        /// is empty, and null after a logged error.
        /// </summary>
        public List<LeitorFacial> Leitores()
        {
            try
            {
                List<LeitorFacial> leitores = new List<LeitorFacial>();
                using (var dr = base.ExecuteReader("SELECT * FROM LeitorFacial"))
                {
                    while (dr != null && dr.Read())
                    {
                        // int.Parse on the text form fails for a NULL IdLeitorFacial or Gmt,
                        // because DBNull gives an empty string, and the direct cast needs
                        // Sincronizado to come back as a boolean; either failure makes the whole
                        // call return null.
                        leitores.Add(
                            new LeitorFacial
                            {
                                Id = int.Parse(dr["IdLeitorFacial"].ToString()),
                                NumeroSerial = dr["NumeroSerial"].ToString(),
                                Descricao = dr["Descricao"].ToString(),
                                Ip = dr["Ip"].ToString(),
                                Sincronizado = (bool)dr["Sincronizado"],
                                Gmt = int.Parse(dr["Gmt"].ToString()),
                                UsuarioAdmin = dr["UsuarioAdmin"].ToString(),
                                SenhaAdmin = dr["SenhaAdmin"].ToString()
                            });
                    }
                }
                return leitores;
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao listar os leitores", "");
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao listar os leitores. [DriverFaceBrimenoSqlite/Leitores]", "");
                return null;
            }
        }

        /// <summary>
        /// Returns null after a logged error, otherwise the list built from the rows read below.
        /// </summary>
        public List<LeitorFacial> Leitores(long idLeitorFacial)
        {
            try
            {
                List<LeitorFacial> leitores = new List<LeitorFacial>();
                using (var dr = base.ExecuteReader($"SELECT * FROM LeitorFacial"))
                {
                    while (dr != null && dr.Read())
                    {
                        // Each row is mapped with only Id, NumeroSerial and Ip; the other
                        // LeitorFacial properties keep their defaults.
                        leitores.Add(
                            new LeitorFacial
                            {
                                Id = int.Parse(dr["IdLeitorFacial"].ToString()),
                                NumeroSerial = dr["NumeroSerial"].ToString(),
                                Ip = dr["Ip"].ToString(),
                            });
                    }
                }
                return leitores;
            }
            catch (System.Exception ex)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao listar o leitor de id [{idLeitorFacial}]", "");
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao listar o leitor de id [{idLeitorFacial}]. [DriverFaceBrimenoSqlite/Leitores/idLeitorFacial]", "");
                return null;
            }
        }

        public Usuario NovoFuncionarioEquipamento(string cartao, string nome, long idLeitorFacial) { return new Usuario(); }

        /// <summary>
        /// Seleciona os comandos e foto na tabela
        /// </summary>
        public List<DriverFaceCadastro> ListarComandosCadastros(long idLeitor)
        {
            // Reads at most 10 queued commands for the reader. Without ORDER BY, SQLite decides
            // which 10 come back, and exceptions are not caught here.
            List<DriverFaceCadastro> comandos = new List<DriverFaceCadastro>();
            string sql = @"SELECT id, IdTipoFacial, idUsuario, 
                                Cartao, nome, admin, urlPhoto
                            FROM Comandos            
                            WHERE idLeitorFacial = " + idLeitor.ToString() +
                                    " limit 10";
            using (var dr = base.ExecuteReader(sql))
            {
                while (dr != null && dr.Read())
                {
                    var comando = new DriverFaceCadastro();
                    comando.Id = ValidarDadoInt(dr["id"]);
                    comando.IdTipoComando = ValidarDadoInt(dr["IdTipoFacial"]);
                    comando.IdUsuario = ValidarDadoInt64(dr["idUsuario"]);
                    // Card text longer than 8 characters is replaced by an empty string, so
                    // '123456789' becomes ''.
                    comando.Cartao = ValidarDadoString(dr["cartao"]).Length > 8 ? "" : ValidarDadoString(dr["cartao"]);
                    comando.Nome = ValidarDadoString(dr["nome"]);
                    // urlPhoto is read as a byte array and decoded as UTF-8; NULL gives an empty
                    // URL and TemFoto false.
                    comando.urlPhoto = dr.GetValue(dr.GetOrdinal("urlPhoto")) is DBNull ? ""
                                        : Encoding.UTF8.GetString((byte[])dr.GetValue(dr.GetOrdinal("urlPhoto")));
                    comando.TemFoto = !string.IsNullOrEmpty(comando.urlPhoto);
                    comando.Admin = ValidarDadoBool(dr["admin"]);
                    comandos.Add(comando);
                }
            }
            return comandos;
        }
        public List<DriverFaceCadastro> ListarComandosCadastros(long idLeitor, long cartao)
        {
            // Uses the same mapping as the overload above, but selects the commands whose
            // idUsuario equals the given card number, with no row limit.
            List<DriverFaceCadastro> comandos = new List<DriverFaceCadastro>();
            string sql = @"SELECT id, IdTipoFacial, idUsuario, 
                                cartao, nome, admin, urlPhoto
                            FROM Comandos            
                            WHERE idLeitorFacial = " + idLeitor.ToString() +
                                    " AND idUsuario  = " + cartao.ToString();
            using (var dr = base.ExecuteReader(sql))
            {
                while (dr != null && dr.Read())
                {
                    var comando = new DriverFaceCadastro();
                    comando.Id = ValidarDadoInt(dr["id"]);
                    comando.IdTipoComando = ValidarDadoInt(dr["IdTipoFacial"]);
                    comando.IdUsuario = ValidarDadoInt64(dr["idUsuario"]);
                    comando.Cartao = ValidarDadoString(dr["cartao"]).Length > 8 ? "" : ValidarDadoString(dr["cartao"]);
                    comando.Nome = ValidarDadoString(dr["nome"]);
                    comando.urlPhoto = dr.GetValue(dr.GetOrdinal("urlPhoto")) is DBNull ? ""
                                        : Encoding.UTF8.GetString((byte[])dr.GetValue(dr.GetOrdinal("urlPhoto")));
                    comando.TemFoto = !string.IsNullOrEmpty(comando.urlPhoto);
                    comando.Admin = ValidarDadoBool(dr["admin"]);
                    comandos.Add(comando);
                }
            }
            return comandos;
        }

        public void ExcluirComandoCadastro(long idLeitor, long idComando)
        {
            // Deletes one command by reader and id; exceptions reach the caller.
            string sql = "DELETE FROM Comandos WHERE idLeitorFacial = " + idLeitor.ToString() + " AND id = " + idComando.ToString() + ";";
            ExecuteNonQuery(sql);
        }

        public bool CarregarConfiguracoesGerais(RegistroDriverFace.RegistroConf registro)
        {
            try
            {
                // Sets the shared PortaLeitorFacial from the registry value, or to the default
                // port when PortaLeitor is null; a null registro throws, is logged and gives
                // false.
                PortaLeitorFacial = registro.PortaLeitor == null ? Constantes.PORTA_PADRAO_LEITOR_FACIAL : registro.PortaLeitor.Valor;
                return true;
            }
            catch (Exception ex)
            {
                Utils.Erro(ex, "");
                return false;
            }
        }

        public RegistroDriverFace.RegistroConf CarregarNomeMaquinaServidor(RegistroDriverFace.RegistroConf registro)
        {
            return registro;
        }

        #endregion

        #region DriverFace
        public void InserirCartao(long id, int ownerId, long cardNumber, String name)
        {

            try
            {

                // INSERT ... SELECT ... WHERE NOT EXISTS adds the card only if the same reader,
                // owner and card are not already stored, so repeated calls leave one row. The card
                // number is compared as quoted text, and the name is bound as a parameter, with
                // null stored as empty.
                querySql = $"INSERT INTO CARTAOLEITORFACIAL (IDLEITORFACIAL, PERSONID, CARTAO, NOME)\r\n" +
                                    $"SELECT {id}, {ownerId}, '{cardNumber}', @nome\r\n" +
                                    $"WHERE NOT EXISTS (\r\n" +
                                    $"SELECT 1 \r\n" +
                                    $"FROM CARTAOLEITORFACIAL \r\n" +
                                    $"WHERE IDLEITORFACIAL = {id}\r\n" +
                                    $"AND PERSONID = {ownerId}\r\n" +
                                    $"AND CARTAO = '{cardNumber}'\r\n" +
                                $");";

                ExecuteNonQuery(querySql, new List<DbParameter> { new System.Data.SQLite.SQLiteParameter("@nome", name ?? "") });
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed.
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao Inserir o cartao [{cardNumber}] da base DriverFaceBrimeno", "");
                new DriverFaceBrimeno.Utils().LogError(ex, $"Erro ao tentar inserir o cartao [{cardNumber}]. [DriverFaceBrimenoSqlite/DeletaLeitor]", "");
            }


        }

        public void ExcluirCartao(long id)
        {
            try
            {
                // Removes all cards of the reader at once; on failure only the id is logged, not
                // the exception.
                string query = $"DELETE FROM CARTAOLEITORFACIAL WHERE IDLEITORFACIAL = {id};";
                ExecuteNonQuery(query);
            }
            catch (Exception)
            {
                new DriverFaceBrimeno.Utils().LogInfo($"Erro ao excluir CARTAOLEITORFACIAL [{id}] da base DriverFaceBrimeno", "");
            }
        }



        /// <summary>
        /// Lists cards of the reader whose owner has no PessoaLeitorFacial row on that reader and
        /// whose card text is shorter than 8 characters, returning at most limit people with empty
        /// photo URLs; exceptions reach the caller.
        /// </summary>
        public List<DriverFaceBrimeno.Entity.Person> BuscarPessoasSemFoto(long id, int limit)
        {
            List<Person> list = new List<Person>();

            // The reader id is bound as @IdLeitorFacial in the outer query and written into the
            // subquery, and both refer to the same reader. In SQLite a negative LIMIT means no
            // limit, so limit -1 returns every match.
            var sql = $@"SELECT idLeitorFacial, PersonId, cartao, Nome 
                                FROM CartaoLeitorFacial C
                            WHERE C.IdLeitorFacial = @IdLeitorFacial AND not PersonId IN (
                                SELECT IdUsuario
                                    FROM PessoaLeitorFacial
                                WHERE IdLeitorFacial = {id}
                                        )
                                AND LENGTH(Cartao) < 8 limit {limit};";
            using (var dr = ExecuteReader(sql, new List<DbParameter> { new System.Data.SQLite.SQLiteParameter("@IdLeitorFacial", id) }))
                if (dr != null)
                    while (dr != null && dr.Read())
                    {
                        var person = new Person();
                        person.card = new Card();
                        person.personId = ValidarDadoInt(dr["PersonId"]);
                        person.card.cardNumber = ValidarDadoString(dr["cartao"]).Length > 8 ? "" : ValidarDadoString(dr["cartao"]);
                        person.name = ValidarDadoString(dr["nome"]);
                        person.photoUrl = "";

                        list.Add(person);
                    }
            return list;
        }
        #endregion
    }
}
