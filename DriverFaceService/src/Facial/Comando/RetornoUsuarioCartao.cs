/*
 * Holds a user reply whose record is a number. Dispose only suppresses finalization and clears no
 * field.
 */
namespace DriverFaceService.Facial.Comando
{
    public class RetornoUsuarioCartao : IDisposable
    {
        public string ret { get; set; }
        public string sn { get; set; }
        public bool result { get; set; }
        public long enrollid { get; set; }
        public string name { get; set; }
        public long admin { get; set; }
        public int backupnum { get; set; }
        public long record { get; set; }
        public string msg {  get; set; }
        public string id { get; set; }

        public void Dispose()
        {
            // Unlike RetornoFoto, nothing is released here, so record and the other values survive
            // Dispose.
            System.GC.SuppressFinalize(this);
        }
    }

    
}
