/*
 * Mutable settings carrier filled by VerificaRegistro and consumed by GravaRegistro. Properties
 * are grouped into common values and those for each TipoProjeto, and reference-typed ones stay
 * null unless set.
 */
using RegistroDriverFace.Entidade;
namespace RegistroDriverFace
{
    public  class RegistroConf
    {
        public  int Projeto { get; set; }
        public  string LogCaminho { get; set; }
        public  int LogMesesApagar { get; set; }
        public int TempoComunicacaoInicial { get; set; }
        public  string CaminhoInstalacao { get; set; }
        public bool LogComunicacao { get; set; }
        //RondaXT
        public IpEndereco IpServidorSenior { get; set; }
        public Porta PortaServidorSenior { get; set; }
        public Porta PortaComunicacaoSenior { get; set; }
        public IpEndereco IpComunicacaoSenior { get; set; }
        /// <summary>
        /// Null when the stored value is missing or not numeric.
        /// </summary>
        public int? CodigoDriverSenior { get; set; }
        //RondaX
        public string DriverKey { get; set; }
        public string PartnerKey { get; set; }
        public UrlComBarraFinal UrlDBSenior { get; set; }
        public string UrlWebSocket { get; set; }
        /// <summary>
        /// Written for every project even though it sits in the RondaX group.
        /// </summary>
        public Porta PortaLeitor { get; set; }

        public string CaminhoCertificado { get; set; }
    }
}
