/*
 * Builds the enabledevice command. MontarComando ignores its argument, and cmd stays null until
 * MontarComando sets it.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class HabilitarLeitor : Comandos
    {
        public string cmd { get; private set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            cmd = "enabledevice";
            return (T)(object)this;
        }
    }
}
