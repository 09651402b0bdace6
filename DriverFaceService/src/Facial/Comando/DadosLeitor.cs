/*
 * Holds the reader's reg, sn and devinfo values, which getCmd serializes to JSON.
 * ServiceEventos.NotificarLeitorConectado hands an instance to subscribers, and MontarComando
 * returns default.
 */
using System.Text.Json;
using DriverFaceService.Facial.BI.Entidade;

namespace DriverFaceService.Facial.Comando
{
    public class DadosLeitor : Comandos
    {
        public string reg { get; set; }
        public string sn { get; set; }
        public InformacaoDispositivo devinfo { get; set; }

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
