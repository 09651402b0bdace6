/*
 * Base for reader commands. The two bookkeeping properties carry JsonIgnore, so getCmd's
 * serialization leaves them out of the command.
 */
using System.Text.Json.Serialization;

namespace DriverFaceService.Facial.Comando;

public abstract class Comandos
{
    [JsonIgnore]
    public int idComandoPendente { get; set; }
    [JsonIgnore]
    public bool enviado { get; set; }
    public abstract string getCmd();
    public abstract T MontarComando<T>(object o);
}
