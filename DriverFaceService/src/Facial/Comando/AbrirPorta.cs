/*
 * Builds the door-open command. MontarComando fills cmd and doornum from its argument and returns
 * the same object, and getCmd then serializes it to JSON.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class AbrirPorta : Comandos
    {
        /// <summary>
        /// Comando abrir porta {"cmd":"opendoor","doornum":1}
        /// </summary>
        public string cmd { get; set; }
        public int doornum { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            this.cmd = "opendoor";
            // The argument must be a boxed int, or this cast throws InvalidCastException.
            this.doornum = (int)o;
            return (T)(object)this;
        }
    }
}
