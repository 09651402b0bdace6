using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class DesabilitarLeitor : Comandos
    {
        /// <summary>
        /// Comando para desabilitar o funcionamento do leitor { "cmd": "disabledevice", "stn": true}
        /// </summary>
        public string cmd { get; set; }
        public bool stn { get; set; }

        public string sn { get; set; }
        /// <summary>
        /// sn and stn are serialized whatever their values, defaulting to null and false.
        /// </summary>
        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Sets only cmd. The caller must set stn and sn, and o is ignored.
        /// </summary>
        public override T MontarComando<T>(object o)
        {
            this.cmd = "disabledevice";
            return (T)(object)this;
        }

    }
}
