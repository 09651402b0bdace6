/*
 * Builds a getuserinfo command requesting one user's photo backup. o must be a boxed long, because
 * unboxing an int or null throws.
 */
using System.Text.Json;


namespace DriverFaceService.Facial.Comando
{
    public class ReceberFoto : Comandos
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
            backupnum = (int)Enums.BackupNum.Foto;
            return (T)(object)this;
        }
    }
}
