/*
 * Holds one configuration record of database connection settings, keys, URLs, install path, port
 * and log and sync options. All members are plain get/set properties. Only LogCaminho has a
 * default, which is built from the application base directory when each instance is created.
 */
namespace DriverFaceService.DriverFaceConfig.Entidade
{
    public class Registro
    {
        public string NomeChave { get; set; }
        public int Projeto { get; set; }
        public int TipoBanco { get; set; }
        public string Servidor { get; set; }
        public string BancoDados { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public int LogMesesApagar { get; set; }
        public int TempoComunicacaoInicial { get; set; }
        public string DriverKey { get; set; }
        public string PartnerKey { get; set; }
        public string UrlDBSenior { get; set; }
        public string UrlWebSocket { get; set; }
        public string UrlDB { get; set; }
        public string CaminhoInstalacao { get; set; }
        public int Porta { get; set; }
        public bool LogComunicacao { get; set; }

        public int IntervaloSincronizacao { get; set; }
        /// <summary>
        /// Assigning LogCaminho replaces this whole path. No joining with the base directory is
        /// done on the new value.
        /// </summary>
        private string logCaminho = AppDomain.CurrentDomain.BaseDirectory + "\\DriverFace\\LogErro";

        public string LogCaminho { get { return logCaminho; } set { logCaminho = value; } }


    }
}
