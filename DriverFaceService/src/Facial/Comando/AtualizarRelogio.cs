/*
 * Holds a cmd and cloudtime pair that getCmd serializes to JSON. MontarComando fills nothing and
 * returns the default of T.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class AtualizarRelogio : Comandos
    {
        public string cmd { get; set; }
        public string cloudtime { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            return default;
        }

    }
}
