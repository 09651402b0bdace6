/*
 * Same getalllog command as ReceberLogAcesso, but with integer from/to bounds. MontarComando
 * leaves those bounds untouched, and they serialize as 0 when unset.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ReceberLogAcessoNSR : Comandos
    {
        public string cmd { get; set; } = "getalllog";
        public bool stn { get; set; }
        public int from { get; set; }
        public int to { get; set; }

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
