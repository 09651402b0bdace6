/*
 * User registration record whose Nome property cleans the stored name on every read. The other
 * members are plain properties.
 */
using System.Text.RegularExpressions;

namespace DriverFaceService.Facial.BI.Entidade
{
    public class DriverFaceCadastro
    {
        private string nome;
        public int Id { get; set; }
        public long IdLeitorFacial { get; set; }
        public int IdTipoComando { get; set; }
        public long IdUsuario { get; set; }
        public string Cartao { get; set; }
        public bool Admin { get; set; }
        public bool TemFoto { get; set; }
        public string urlPhoto { get; set; }
        public byte[] foto { get; set; }
        public int Tentativa { get; set; }
        public DateTime DataHoraTentativa { get; set; }

        public string Nome
        {
            get
            {
                // A null name reads back as "". Otherwise any character that is not an ASCII
                // letter, digit or whitespace is removed, so "José-Silva" becomes "JosSilva". The
                // setter keeps the raw value, and the filter runs again on each get.
                if (nome == null)
                {
                    return "";
                }
                else
                {
                    return Regex.Replace(nome, @"[^a-zA-Z0-9\s]", "");
                }

            }
            set
            {
                nome = value;
            }
        }
    }
}
