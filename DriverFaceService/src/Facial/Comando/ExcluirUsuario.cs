using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ExcluirUsuario : Comandos
    {
        public string cmd { get; set; }
     
        public int backupnum { get; set; }

        public long enrollid { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            this.cmd = "deleteuser";
            // o must be a boxed long. A boxed int or null throws at the (long) cast.
            this.enrollid = (long)o;            
            this.backupnum = (int)Enums.BackupNum.Todos;
            return (T)(object)this;
        }
    }
}
