/*
 * Builds the getdevcap command. The argument is ignored, and cmd stays null until MontarComando
 * sets it.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ReceberCapacidadeLeitor : Comandos
    {
        public string cmd { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            cmd = "getdevcap";
            return (T)(object)this;
        }
    }
}
