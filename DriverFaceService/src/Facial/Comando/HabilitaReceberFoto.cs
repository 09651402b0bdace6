/*
 * Builds a setdevinfo command that sets use_logphoto to the string passed as o. A null argument
 * passes the cast and serializes as null.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class HabilitaReceberFoto : Comandos
    {
        public string cmd { get; private set; }
        public string use_logphoto { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            cmd = "setdevinfo";
            use_logphoto = (string)o ;
            return (T)(object)this;
        }
    }
}
