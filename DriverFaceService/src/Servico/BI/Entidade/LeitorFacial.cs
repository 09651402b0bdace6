/*
 * Holds the state of one facial reader. That covers its identity and description, the live
 * Mensagem connection used to send to it, capacity and count figures, sync and emergency flags,
 * and per-reader lists of pending commands and users. The lists and acessoAtual are created with
 * the object, so they stay non-null unless replaced.
 */
using DriverFaceService.Facial.BI.Entidade;
using DriverFaceService.Facial.Comando;
using DriverFaceService.Facial.WebSocket;
using DriverFaceBrimeno.Entity;
using System;
using System.Collections.Generic;

namespace DriverFaceService.Servico.BI.Entidade
{
    public class LeitorFacial
    {
        public long Id { get; set; }
        public string NumeroSerial { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Starts as the local time at which the object was constructed.
        /// </summary>
        public DateTime OnlineData { get; set; } = DateTime.Now;
        public string UltimoMAC { get; set; }
        /// <summary>
        /// Session used to send to this reader; null until assigned.
        /// </summary>
        public Mensagem Cliente { get; set; }
        public Extensiveis.Tipo TipoEquipamento { get; set; }
        public bool ControlaSensorPorta { get; set; }
        public int PendenciaAtual { get; set; }
        public int AguardandoPendencia { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can change it.
        /// </summary>
        public Comandos ComandoAEnviar { get; internal set; }
        public string Porta { get; set; }



        public List<Comandos> lstComandosCadastro { get; set; } = new List<Comandos>();


        public bool Sincronizado { get; set; }
        public String Ip { get; set; }
        public Int32 Gmt { get; set; }
        public DateTime? UltimaSincronizacao { get; set; }
        public DateTime? UltimaVerificacao { get; set; }
        public string UsuarioAdmin { get; set; }
        public string SenhaAdmin { get; set; }
        public int NumeroMaximoTentativas { get; set; }
        public long Processados { get; set; }
        public int MaximoFaces { get; set; }
        public int MaximoUsuarios { get; set; }
        public int QtdUsuarios { get; set; }
        public int QtdFaces { get; set; }
        public System.Threading.Timer TimerEmergencia { get; set; }
        public Device DispositivoIntegrado { get; set; }
        public bool Status { get; set; }
        public string Firmware { get; internal set; }

        public AcessoAtual acessoAtual { get; set; } = new AcessoAtual();

        public List<Usuario> listaUsuarioLeitor { get; set; } = new List<Usuario>();

        public LeitorFacial()
        {

        }

        public LeitorFacial(string numserial, string descricao)
        {
            this.NumeroSerial = numserial;
            this.Descricao = descricao;
        }

        public bool EstadoEmergencia { get; set; }

        /// <summary>
        /// Returns the type name from object.ToString, so logs show the class name rather than the
        /// serial.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Counts mismatches without updating PendenciaAtual: with PendenciaAtual at 3, calls with
        /// 5, 5 and 3 raise AguardandoPendencia by 2, and PendenciaAtual stays 3.
        /// </summary>
        public void VerificaAguardarPendencia(int pendencia)
        {
            if (PendenciaAtual != pendencia)
                this.AguardandoPendencia++;
        }

    }
}
