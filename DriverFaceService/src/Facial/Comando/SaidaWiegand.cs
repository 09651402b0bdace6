/*
 * Builds a setdevinfo command that sets the Wiegand output mode and bit option from the
 * ConfiguracaoWiegand passed to MontarComando.
 */
using DriverFaceService.Facial.BI.Entidade;
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class SaidaWiegand : Comandos
    {
        public string cmd { get; set; }

        public SaidaWiegand(string cmd)
        {
            this.cmd = cmd;
        }

        public int wiegand_output_mode { get; set; }
        public int wiegand_output_bit { get; set; }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            ConfiguracaoWiegand configWiegand = (ConfiguracaoWiegand)o;
            // Overwrites the cmd given to the constructor. The constructor's value survives only
            // if MontarComando is never called.
            cmd = "setdevinfo";
            wiegand_output_mode = configWiegand.saida;
            wiegand_output_bit = configWiegand.habilita42Bits;
            return (T)(object)this;
        }
    }
}
