/*
 * SaidaWiegand copies saida and habilita42Bits into its Wiegand output fields.
 */
namespace DriverFaceService.Facial.BI.Entidade
{
    public class ConfiguracaoWiegand
    {
        public int saida {  get; set; }
        public int habilita42Bits { get; set; }
    }
}
