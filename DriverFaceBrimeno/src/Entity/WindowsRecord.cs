/*
 * Filled by LoadRecord in the Manager constructor; Main passes the whole record to
 * CommunicationHTTP and starts the WebSocket with UrlWebSocket and DriverKey.
 */
namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Settings read from the Windows registry by LoadRecord.
    /// </summary>
    public class WindowsRecord
    {
        public string NomeChave { get; set; }
        public int Projeto { get; set; }
        public string LogCaminho { get; set; }
        public string CaminhoInstalacao { get; set; }
        public string PartnerKey { get; set; }
        public string DriverKey { get; set; }
        public string UrlDB { get; set; }
        public string UrlDBSenior { get; set; }
        public string UrlWebSocket { get; set; }
        public int IntervaloPedidoRonda { get; set; }
        public string IpRonda { get; set; }
        public int PortaRonda { get; set; }
    }
}
