/*
 * Builds a setuserinfo command that sends a user's photo. MontarComando fills the id, name, photo
 * backup number, formatted photo record and admin flag from a Usuario, and getCmd serializes the
 * result as JSON.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class EnviarFoto : Comandos
    {
        public string cmd { get; set; }
        public long enrollid { get; set; }
        public string name { get; set; }
        public int backupnum { get; set; }
        public int admin { get; set; }
        public string record { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            // o must be a Usuario. Any other type throws InvalidCastException.
            BI.Entidade.Usuario usuario = (BI.Entidade.Usuario)o;
            cmd = "setuserinfo";
            this.enrollid = usuario.id;
            this.name = usuario.nome;
            this.backupnum = (int)Enums.BackupNum.Foto;
            // Runs after enrollid and name are set, so LerFoto's error message can include them.
            LerFoto(usuario);
            this.admin = usuario.admin == true ? 1 : 0;
            return (T)(object)this;
        }

        private void LerFoto(BI.Entidade.Usuario usuario)
        {
            string foto = Servico.Utils.FormatarImagemPadraoLeitor(usuario.foto, 800, 800, 50, true);
            if (foto != null)
            {
                this.record = foto;
            }
            else {
                // When the photo is rejected, record keeps its previous value (null on a fresh
                // instance), and the command is still returned.
                Servico.Utils.Erro($"Foto não aceita no sistema nome {name} credencial {enrollid}", "");
            }
        }
    }
}
