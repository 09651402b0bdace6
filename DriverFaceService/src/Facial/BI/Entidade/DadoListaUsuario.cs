/*
 * Data for one user list entry: enrollment id, admin flag as text, and backup number.
 */
using DriverFaceService.Servico;
using WebSocketSharp;

namespace DriverFaceService.Facial.BI.Entidade
{
    public class DadoListaUsuario
    {
        public long enrollid {  get; set; }

        public string admin {  get; set; }

        public int backupnum { get; set; }

    }
}
