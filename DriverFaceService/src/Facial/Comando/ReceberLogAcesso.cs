/*
 * Builds a getalllog command with text from/to bounds. MontarComando only resets cmd and sets stn
 * to false. from and to keep whatever the caller set, and are null by default.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ReceberLogAcesso : Comandos
    {
        public string cmd { get; set; } = "getalllog";
        public bool stn { get; set; }
        public string from { get; set; }
        public string to { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            cmd = "getalllog";
            stn = false;
            return (T)(object)this;
        }

       
    }
}
