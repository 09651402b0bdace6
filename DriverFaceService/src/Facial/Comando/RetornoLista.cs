/*
 * Holds a reader's user-list reply; Dispose drops the record list before suppressing finalization.
 */
using DriverFaceService.Facial.BI.Entidade;

namespace DriverFaceService.Facial.Comando
{
    /// <summary>
    /// The reader's reply to getuserlist.
    /// </summary>
    public class RetornoLista : IDisposable
    {
        public string ret { get; set; }
        public bool result { get; set; }
        /// <summary>
        /// Null after Dispose, which clears it.
        /// </summary>
        public List<DadoListaUsuario> record { get; set; }

        public void Dispose()
        {
            this.record = null;
            System.GC.SuppressFinalize(this);
        }
    }
}
