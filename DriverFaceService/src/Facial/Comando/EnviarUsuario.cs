/*
 * Builds a setuserinfo command carrying a user's id, name, admin flag, card number and, when one
 * is available, a formatted photo. There are two entry points: the generic MontarComando takes a
 * DriverFaceCadastro, and the overload takes a Usuario. Both use ReceberFoto for the photo, and
 * getCmd serializes the filled object as JSON.
 */
using System.Text.Json;
using DriverFaceService.Facial.BI.Entidade;

namespace DriverFaceService.Facial.Comando
{
    public class EnviarUsuario : Comandos
    {
        public string cmd { get; set; }
        public long enrollid { get; set; }
        public string name { get; set; }
        public int backupnum { get; set; }
        public int pwd { get; set; }
        public int admin { get; set; }
        public string record { get; set; }
        public int verifymode { get; set; }
        /// <summary>
        /// Neither MontarComando changes this default of 1. pwd and verifymode likewise stay 0.
        /// </summary>
        public int enable { get; set; } = 1;
        public long card { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            DriverFaceCadastro cadastro = (DriverFaceCadastro)o;
            cmd = "setuserinfo";
            this.enrollid = cadastro.IdUsuario;
            string hexFoto = ReceberFoto(cadastro.foto);
            // A null or empty photo result means no usable photo, so backupnum 0 and record "0"
            // are sent instead.
            if (!string.IsNullOrEmpty(hexFoto))
            {
                this.backupnum = (int)Enums.BackupNum.Foto;
                this.record = hexFoto;
            }
            else {
                this.backupnum = 0;
                this.record = "0";
            }
            
            // Uses the filtered Nome, so symbols and accented letters are dropped. The Usuario
            // overload sends nome unfiltered.
            this.name = cadastro.Nome;
            this.admin = cadastro.Admin == true ? 1 : 0;
            if (!string.IsNullOrEmpty(cadastro.Cartao))
            {
                // Cartao must be decimal digits within long range. Otherwise long.Parse throws
                // FormatException or OverflowException.
                this.card = long.Parse(cadastro.Cartao);
            }
            else {
                this.card = 0;
            }
            return (T)(object)this;
        }

        private static string ReceberFoto(byte[] fotoArray)
        {
            // Returns "" for a null or empty array without calling the formatter. The formatter's
            // own result, which may be null, is passed through unchanged.
            string fotoResultado = "";
            if (fotoArray != null && fotoArray.Length != 0)
            {
                fotoResultado = Servico.Utils.FormatarImagemPadraoLeitor(fotoArray, 800, 800, 50, true);
            }
            return fotoResultado;
        }


        public EnviarUsuario MontarComando(Usuario usuario)
        {
            cmd = "setuserinfo";
            this.enrollid = usuario.id;
            string hexFoto = ReceberFoto(usuario.foto);
            if (!string.IsNullOrEmpty(hexFoto))
            {
                this.backupnum = (int)Enums.BackupNum.Foto;
                this.record = hexFoto;
            }
            else
            {
                this.backupnum = 0;
                this.record = "0";
            }

            this.name = usuario.nome;            
            this.admin = usuario.admin == true ? 1 : 0;
            if (usuario.cartao != null && usuario.cartao.Length > 0)
            {
                // The card is parsed before the comparison. Values above NUMERO_MAXIMO_WIEGAND go
                // through ConvertWg26toWg10, and the converted text is parsed; smaller values are
                // used as parsed.
                this.card = long.Parse(usuario.cartao) > Provedor.Constantes.NUMERO_MAXIMO_WIEGAND ? long.Parse(Servico.Utils.ConvertWg26toWg10(usuario.cartao)) : long.Parse(usuario.cartao);                
            }
            else {
                this.card = 0;
            }
            return this;
        }
    }
}
