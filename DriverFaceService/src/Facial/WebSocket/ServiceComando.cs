/*
 * Handles messages the reader sends on its own, which Mensagem forwards when they have a "cmd"
 * property. The cmd value picks one of three handlers, and "senduser" is routed a second time by
 * its backupnum value. Each handler turns the JSON back into text, deserializes it with
 * System.Text.Json into a typed object, and reports it to ServiceEventos together with the
 * Mensagem so replies reach the same reader. The "reg" handler also sets the Mensagem's
 * equipamento, which later log lines use.
 */
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.WebSocket;
using DriverFaceService.Provedor.Entidade;
using DriverFaceService.Servico.Online;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DriverFaceService.Facial.WebSocket
{
    public class ServiceComando
    {
        /// <summary>
        /// Keyed by the value of "cmd"; an unknown value makes ValidarComando throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Action<JObject>> mensagemComando;

        private Dictionary<string, Action<JObject>> TiposSendUserBackupnum;

        private Mensagem mensagem;
        private ServiceEventos retorno;

        public ServiceComando(Mensagem mensagem, ServiceEventos retorno)
        {
            this.retorno = retorno;
            this.mensagem = mensagem;
            IniciarMensagemComando();
            IniciarTiposSendUserBackupnum();
        }

        public void ValidarComando(JObject json)
        {
            // Exceptions are not caught here; they reach Mensagem.OnMessage, which closes the
            // connection.
            mensagemComando[json["cmd"].ToString()].Invoke(json);
        }


        private void IniciarMensagemComando()
        {
            mensagemComando = new Dictionary<string, Action<JObject>>();
            mensagemComando.Add("senduser", ProcessarSendUser);
            mensagemComando.Add("reg", ProcessarReg);
            mensagemComando.Add("sendlog", ProcessarSendLog);
        }

        private void IniciarTiposSendUserBackupnum()
        {
            TiposSendUserBackupnum = new Dictionary<string, Action<JObject>>();
            TiposSendUserBackupnum.Add(((int)Enums.BackupNum.Foto).ToString(), ProcessarSendUserFoto);
            TiposSendUserBackupnum.Add(((int)Enums.BackupNum.Cartao).ToString(), ProcessarSendUserCartao);
            TiposSendUserBackupnum.Add(((int)Enums.BackupNum.Senha).ToString(), ProcessarSendUserSenha);
            TiposSendUserBackupnum.Add(((int)Enums.BackupNum.TodosDados).ToString(), ProcessarSendUserTodos);
        }


        private void ProcessarReg(JObject json)
        {

            var objetoJson = JsonSerializer.Deserialize<DadosLeitor>(json.ToString());
            // Stored upper-cased, so "abc123" becomes "ABC123"; a null sn throws here.
            mensagem.equipamento = objetoJson.sn.ToUpper();
            retorno.NotificarLeitorConectado(mensagem, objetoJson);
        }

        private void ProcessarSendLog(JObject json)
        {
            var objetoJson = JsonSerializer.Deserialize<RegistrosAcesso>(json.ToString());
            retorno.NotificarAcessoLeitor(mensagem, objetoJson);
        }

        private void ProcessarSendUser(JObject json)
        {
            // An unlisted backupnum such as 13 is not processed but is still acknowledged; a
            // missing backupnum property throws before any reply is sent.
            if (TiposSendUserBackupnum.TryGetValue(json["backupnum"].ToString(), out var processar))
                processar.Invoke(json);
            // The OK reply goes out only after the handler returns, so a handler exception skips
            // it and the connection is closed instead.
            mensagem.ResponderComandoOK("senduser");

        }

        private void ProcessarSendUserFoto(JObject json)
        {
            var objetoJson = JsonSerializer.Deserialize<RetornoFoto>(json.ToString());

            // Skips a null deserialization result and a message without record data.
            if (objetoJson?.record != null && objetoJson != null)
                if (objetoJson.enrollid.ToString().Length <= 12)
                {
                    DriverFaceService.Facial.BI.Entidade.Usuario usuario = new Facial.BI.Entidade.Usuario
                    {
                        id = Int64.Parse(objetoJson.enrollid.ToString()),
                        nome = objetoJson.name,
                        foto = Convert.FromBase64String(objetoJson.record),
                        admin = objetoJson.admin == 1
                    };
                    retorno.NotificarRetornoNovoUsuario(objetoJson.result, usuario, mensagem);

                }
        }

        /// <summary>
        /// Backupnum 0 puts record into the card field, just as the Cartao handler does.
        /// </summary>
        private void ProcessarSendUserTodos(JObject json) {

            var objetoJson = JsonSerializer.Deserialize<RetornoUsuarioCartao>(json.ToString());

            if (objetoJson.enrollid.ToString().Length <= 12)
            {
                DriverFaceService.Facial.BI.Entidade.Usuario usuario = new Facial.BI.Entidade.Usuario
                {
                    id = Int64.Parse(objetoJson.enrollid.ToString()),
                    nome = objetoJson.name,
                    cartao = objetoJson.record.ToString()
                };
                retorno.NotificarRetornoNovoUsuario(objetoJson.result, usuario, mensagem);

            }
        }

        /// <summary>
        /// Same flow as the card handler, except that record becomes the password field.
        /// </summary>
        private void ProcessarSendUserSenha(JObject json)
        {
            var objetoJson = JsonSerializer.Deserialize<RetornoUsuarioCartao>(json.ToString());

            if (objetoJson.enrollid.ToString().Length <= 12)
            {
                DriverFaceService.Facial.BI.Entidade.Usuario usuario = new Facial.BI.Entidade.Usuario
                {
                    id = Int64.Parse(objetoJson.enrollid.ToString()),
                    nome = objetoJson.name,
                    senha = objetoJson.record.ToString()
                };
                retorno.NotificarRetornoNovoUsuario(objetoJson.result, usuario, mensagem);

            }
        }

        private void ProcessarSendUserCartao(JObject json)
        {
            var objetoJson = JsonSerializer.Deserialize<RetornoUsuarioCartao>(json.ToString());
                        
            if (objetoJson.enrollid.ToString().Length <= 12)
            {
                DriverFaceService.Facial.BI.Entidade.Usuario usuario = new Facial.BI.Entidade.Usuario
                {
                    id = Int64.Parse(objetoJson.enrollid.ToString()),
                    nome = objetoJson.name,
                    cartao = objetoJson.record.ToString()
                };
               retorno.NotificarRetornoNovoUsuario(objetoJson.result, usuario, mensagem);
                
            }
        }
    }
}
