/*
 * Reply for an offline access event. Its four values are fixed at construction, and getCmd
 * serializes them as JSON under their property names: ret, result, reason and logindex.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class AcessoOffLine : Comandos
    {
        public string ret { get; private set; }
        public bool result { get; private set; }
        public int reason { get; private  set; }
        public int logindex { get; private set; }

        public AcessoOffLine(string ret, bool result, int reason, int logindex)
        {
            this.ret = ret;
            this.result = result;
            this.reason = reason;
            this.logindex = logindex;
        }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
           // Ignores o and returns this instance. T must be a type this converts to, or the cast
           // throws.
           return (T)(object)this;
        }
    }
}
