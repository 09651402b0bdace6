/*
 * Builds the card-reading configuration command. The constructor sets cmd to setdevlock and copies
 * the three format numbers, and getCmd serializes them as JSON.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ConfiguracaoLeituraCartao : Comandos
    {
        public string cmd { get; set; }
        public int wgformat { get; set; }
        public int wgoutput { get; set; }
        public int cardformat { get; set; }

        public ConfiguracaoLeituraCartao(int formatoWiegand, int saidaWiegand, int formatoCartao)
        {
            this.cmd = "setdevlock"; // setdevlock
            this.wgformat = formatoWiegand; // 0-26-wiegand 1-34-wiegand
            this.wgoutput = saidaWiegand; // uid - user iid
            this.cardformat = formatoCartao; // 0 - 26 bit, 1-34 bit
        }

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            // Every call throws NotSupportedException, so the constructor is the only way to fill
            // this command.
            throw new NotSupportedException();
        }
    }
}
