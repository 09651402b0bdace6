/*
 * Runs one WebSocketSharp session for each connected reader. Every incoming text frame is parsed
 * as a JSON object and logged under the reader's serial. It then goes to ServiceComando when it
 * has a "cmd" property, or to ServiceRetorno when it has "ret". The same instance carries traffic
 * back to the device: each send method serializes a command object with getCmd, logs it and writes
 * it to this session. Receive failures and most send failures notify ServiceEventos, log the
 * exception and close the session through FecharConexaoLeitor; the two configuration senders only
 * log.
 */
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.WebSocket;
using DriverFaceService.Servico;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace DriverFaceService.Facial.WebSocket
{
    public class Mensagem : WebSocketBehavior
    {

        /// <summary>
        /// Static, so every connection shares one lock: messages from all readers are handled one
        /// at a time, and a slow handler for one reader delays the others.
        /// </summary>
        private static readonly object _lock = new object();

        private ServiceComando serviceComando;
        private ServiceRetorno serviceRetorno;

        /// <summary>
        /// Set in OnOpen from the remote endpoint, and only when connections are accepted.
        /// </summary>
        public string Ip { get; set; }
        /// <summary>
        /// Empty until the device sends "reg", when ServiceComando stores the upper-cased serial
        /// here; log lines written before that carry an empty name.
        /// </summary>
        public string equipamento { get; set; }
        public ServiceEventos serviceEventos;

        /// <summary>
        /// Keyed by top-level JSON property name, not by its value; built once in the constructor.
        /// </summary>
        private Dictionary<string, Action<JObject>> mensagemEntrada;

        /// <summary>
        /// When false, the session still opens, but OnOpen and OnMessage do nothing, so the device
        /// gets no replies; OnClose still raises the error notification.
        /// </summary>
        private bool aceitaConexao;
        /// <summary>
        /// Both services receive this instance so their handlers can reply on the same connection
        /// and update equipamento.
        /// </summary>
        public Mensagem(ServiceEventos serviceEventos, bool aceitaConexao)
        {
            this.aceitaConexao = aceitaConexao;
            this.equipamento = "";
            this.serviceEventos = serviceEventos;
            serviceComando = new ServiceComando(this, this.serviceEventos);
            serviceRetorno = new ServiceRetorno(this, this.serviceEventos);
            IniciarMensagemEntrada();
        }

        private void IniciarMensagemEntrada()
        {
            mensagemEntrada = new Dictionary<string, Action<JObject>>();
            mensagemEntrada.Add("cmd", ProcessarCmd);
            mensagemEntrada.Add("ret", ProcessarRet);
        }

        /// <summary>
        /// Catches its own exceptions, unlike ProcessarCmd, so a failing "ret" is logged with the
        /// "tratarRetorno:" prefix before the connection is closed.
        /// </summary>
        private void ProcessarRet(JObject json)
        {
            try
            {
                serviceRetorno.ValidarComando(json);
            }
            catch (Exception err)
            {
                serviceEventos.NotificarErro(false, this);
                DriverFaceService.Servico.Utils.Erro("tratarRetorno: " + err.Message);
                DriverFaceService.Servico.Utils.Erro(err.StackTrace);
                this.FecharConexaoLeitor();
            }
        }

        /// <summary>
        /// No catch here: any exception, including the lookup failure for an unrecognised cmd
        /// value, rises to OnMessage, which notifies, logs and closes the connection.
        /// </summary>
        private void ProcessarCmd(JObject json)
        {
            serviceComando.ValidarComando(json);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            lock (_lock)
            {
                // Messages are dropped silently when this session was built not to accept
                // connections.
                if (this.aceitaConexao)
                {
                    try
                    {
                        using (System.IO.StringReader reader = new System.IO.StringReader(e.Data))
                        {
                            using (JsonTextReader jsonReader = new JsonTextReader(reader))
                            {
                                // A frame that is not a JSON object throws here and takes the
                                // catch path, which closes the connection.
                                JObject json = JObject.Load(jsonReader);

                                // The raw frame is logged only after it has parsed successfully.
                                Utils.Logs(e.Data, equipamento);

                                // The break means only the first matching key's handler runs; a
                                // frame with neither "cmd" nor "ret" is ignored without error.
                                foreach (var campo in mensagemEntrada.Keys)
                                {
                                if (json[campo] != null)
                                {
                                    mensagemEntrada[campo].Invoke(json);
                                    break;
                                }
                                }
                            json = null;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        serviceEventos.NotificarErro(false, this);
                        Utils.Erro("OnMessage: " + err.Message);
                        Utils.Erro(err.StackTrace);
                        this.FecharConexaoLeitor();
                    }
                }
            }
        }


        protected override void OnOpen()
        {
            try
            {
                if (this.aceitaConexao)
                {
                    serviceEventos.NotificarStatusEquipamento(true, this);
                    IgnoreExtensions = true;
                    // Taken from the remote endpoint of the underlying connection.
                    this.Ip = this.Context.UserEndPoint.Address.ToString();
                }
            }
            catch (Exception err)
            {
                Utils.Erro("OnOpen: " + err.Message);
                Utils.Erro(err.StackTrace);
                this.FecharConexaoLeitor();
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            try
            {
                // Every close, whatever its cause, is reported through the error notification with
                // conectado false, so listeners see it the same way as a failure.
                serviceEventos.NotificarErro(false, this);
            }
            catch (Exception err)
            {
                Utils.Erro("OnClose: " + err.Message);
                Utils.Erro(err.StackTrace);
                this.FecharConexaoLeitor();
            }
        }

        /// <summary>
        /// EnviarComandos
        /// </summary>
        public bool enviarComando(Comandos comando)
        {
            // Returns true once Send returns without throwing; on any exception the connection is
            // reported, logged and closed, and false is returned.
            try
            {
                Utils.Logs(comando.getCmd(), this.equipamento);
                this.Send(comando.getCmd());
                return true;
            }
            catch (Exception e)
            {
                serviceEventos.NotificarErro(false, this);
                Utils.Erro("Erro em enviar comando: " + e.Message + "");
                Utils.Erro(e.StackTrace);
                this.FecharConexaoLeitor();
                return false;
            }
        }

        /// <summary>
        /// Acknowledges a device command: ret echoes descricao, result is always true, and
        /// cloudtime is the server's local time in "yyyy-MM-dd HH:mm:ss" form.
        /// </summary>
        public void ResponderComandoOK(string descricao)
        {
            try
            {
                RespostaComando respostaComando = new RespostaComando
                {
                    ret = descricao,
                    result = true,
                    cloudtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };

                Utils.Logs(respostaComando.getCmd(), this.equipamento);

                this.Send(respostaComando.getCmd());
            }
            catch (Exception e)
            {
                serviceEventos.NotificarErro(false, this);
                Utils.Erro("Erro em enviar comando: " + e.Message + "");
                Utils.Erro(e.StackTrace);
                this.FecharConexaoLeitor();
            }
        }

        /// <summary>
        /// Same reply as ResponderComandoOK, plus nosenduser set to true.
        /// </summary>
        public void ResponderComandoReg(string descricao)
        {
            try
            {
                RespostaComandoReg respostaComandoReg = new RespostaComandoReg
                {
                    ret = descricao,
                    result = true,
                    cloudtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    nosenduser = true
                };

                Utils.Logs(respostaComandoReg.getCmd(), this.equipamento);

                this.Send(respostaComandoReg.getCmd());
            }
            catch (Exception e)
            {
                serviceEventos.NotificarErro(false, this);
                Utils.Erro("Erro em enviar comando: " + e.Message + "");
                Utils.Erro(e.StackTrace);
                this.FecharConexaoLeitor();
            }
        }

        public void EnviarComandoAtualizarData(DateTime data)
        {
            try
            {
                // Unlike the replies above, cloudtime comes from the data argument, not from the
                // current time.
                AtualizarRelogio comando = new AtualizarRelogio()
                {
                    cmd = "settime",
                    cloudtime = data.ToString("yyyy-MM-dd HH:mm:ss")
                };

                // Sent before logging, so a send failure skips the log entry.
                this.Send(comando.getCmd());

                Utils.Logs(comando.getCmd(), this.equipamento);

            }
            catch (Exception e)
            {
                serviceEventos.NotificarErro(false, this);
                Utils.Erro("Erro em enviar comando: " + e.Message + "");
                Utils.Erro(e.StackTrace);
                this.FecharConexaoLeitor();
            }
        }

        /// <summary>
        /// Errors here are only logged: no error notification is raised and the connection stays
        /// open, unlike the other send paths.
        /// </summary>
        public void EnviarConfiguracoesLeitor(ConfiguracaoLeituraCartao configuracaoLeituraCartao)
        {
            try
            {
                string mensagem = configuracaoLeituraCartao.getCmd();
                Utils.Logs(mensagem, this.equipamento);
                this.Send(mensagem);
                // Blocks the calling thread for 200 ms after every configuration send.
                Thread.Sleep(200);
            }
            catch (Exception err)
            {
                DriverFaceService.Servico.Utils.Erro(err);
            }
        }

        /// <summary>
        /// Same error handling as EnviarConfiguracoesLeitor, without the pause.
        /// </summary>
        public void EnviarConfiguracoesServidor(ServidorValida servValida)
        {
            try
            {
                string mensagem = servValida.getCmd();
                Utils.Logs(mensagem, this.equipamento);
                this.Send(mensagem);
            }
            catch (Exception err)
            {
                DriverFaceService.Servico.Utils.Erro(err);
            }
        }

        /// <summary>
        /// Returns true when the send succeeds; on failure the connection is closed and the method
        /// falls through to return false.
        /// </summary>
        public bool ResponderAcessoOnline(ResponderAcessoLiberado acesso)
        {
            try
            {
                string mensagem = acesso.getCmd();
                Utils.Logs(mensagem, this.equipamento);
                this.Send(mensagem);
                return true;
            }
            catch (Exception e)
            {
                serviceEventos.NotificarErro(false, this);
                Utils.Erro("Erro em enviar comando: " + e.Message + "");
                Utils.Erro(e.StackTrace);
                this.FecharConexaoLeitor();
            }

            return false;
        }

        public bool ResponderAcessoOffLine(int logIndex)
        {
            try
            {
                // The reply echoes the device's logIndex; the other arguments are the same on
                // every call.
                String msg = new AcessoOffLine("sendlog", true, 1, logIndex).getCmd();
                Utils.Logs(msg, this.equipamento);
                this.Send(msg);
                return true;
            }
            catch (Exception e)
            {
                serviceEventos.NotificarErro(false, this);
                Utils.Erro("Erro em enviar comando: " + e.Message + "");
                Utils.Erro(e.StackTrace);
                this.FecharConexaoLeitor();
            }

            return false;
        }

        public void FecharConexaoLeitor()
        {
            try
            {
                // Only an open socket is closed, so once the state has left Open, later calls from
                // other error handlers do nothing.
                if (this.Context.WebSocket.ReadyState is WebSocketSharp.WebSocketState.Open)
                {
                    // Removes the session from the server's session manager by ID, turns on
                    // KeepClean for that manager, then closes the socket itself.
                    this.Sessions.CloseSession(this.ID);
                    this.Sessions.KeepClean = true;
                    this.Context.WebSocket.Close();
                }
            }
            catch (Exception e)
            {
                // Failures while closing are only logged, so callers never get an exception from
                // here.
                Utils.Erro("Erro ao fechar conexão " + e.Message);
            }
        }
    }
}
