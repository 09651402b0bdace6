/*
 * Builds a getuserinfo command for all stored data of one user, identified by the boxed long
 * passed as o.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ReceberUsuario : Comandos
    {
        public int backupnum { get; set; }
        public string cmd { get; set; }
        public long enrollid { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            cmd = "getuserinfo";
            enrollid = (long)o;
            backupnum = (int)Enums.BackupNum.TodosDados;
            return (T)(object)this;
        }
    }
}
