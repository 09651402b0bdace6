/*
 * Holds a user reply whose photo data is in record. Dispose clears record so the string can be
 * collected while the object is still referenced.
 */
using System.Security.Policy;

namespace DriverFaceService.Facial.Comando
{
    public class RetornoFoto : IDisposable
    {
        public string ret { get; set; }

        public string sn { get; set; }
        public bool result { get; set; }
        public long enrollid { get; set; }
        public string name {  get; set; }
        public int admin {  get; set; }
        public int card {  get; set; }
        public int faceflag {  get; set; }
        public int backupnum { get; set; }
        public string record { get; set; }
        public void Dispose()
        {
            this.record = null;
            System.GC.SuppressFinalize(this);
        }

        
    }
}
