/*
 * A command whose getCmd returns an empty string and whose MontarComando returns default(T).
 */
namespace DriverFaceService.Facial.Comando;

public class ConfigurarLeitor : Comandos
{
    public override string getCmd()
    {
        return "";
    }

    public override T MontarComando<T>(object o)
    {
        return default;
    }
}
