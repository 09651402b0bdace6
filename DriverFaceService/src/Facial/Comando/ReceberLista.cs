/*
 * Builds a getuserlist command. o must be a boxed bool, which is copied into stn; unboxing null
 * throws NullReferenceException.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ReceberLista : Comandos
    {
        public string cmd { get; set; }
        public bool stn { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            this.cmd = "getuserlist";
            this.stn = (bool)o;
            return (T)(object)this;
        }
    }
}
