/*
 * User data with photo, password, card and flag fields. Dispose only drops the photo array
 * reference and leaves every other field as it is.
 */
namespace DriverFaceService.Facial.BI.Entidade
{
    public class Usuario : IDisposable
    {

        public long id { get; set; }
        public string nome { get; set; }

        public bool possuiFoto { get; set; }

        public byte[] foto { get; set; }
        public string urlFoto { get; set; }

        public string senha { get; set; }
        public bool alteraSenha { get; set; }
        public bool possuiSenha { get; set; }
        public bool possuiCartao { get; set; }
        public string cartao { get; set; }
        public bool admin { get; set; }
        public bool bloqueado { get; set; }
        public DateTime? dataFoto { get; set; }

        public bool reenvia { get; set; }

        public string macOrigem { get; set; }
        public long idTabela {  get; set; }

        public void Dispose()
        {
            // Nulling foto lets the array be collected while the Usuario is still referenced.
            // Calling Dispose again is harmless.
            this.foto = null;
            System.GC.SuppressFinalize(this);
        }
    }
}
