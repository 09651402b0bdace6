using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    /// <summary>
    /// The driver's reply to a command the reader sent. getCmd serializes the runtime type, so a
    /// RespostaComandoReg keeps its nosenduser.
    /// </summary>
    public class RespostaComando : Comandos
    {
        public string ret { get; set; }
        public bool result { get; set; }
        public string cloudtime { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this, GetType());
        }

        public override T MontarComando<T>(object o)
        {
            return (T)(object)this;
        }
    }
}
