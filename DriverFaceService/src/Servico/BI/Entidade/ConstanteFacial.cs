/*
 * Door event codes; the values are not contiguous and jump from 1 to 5.
 */
namespace DriverFaceService.Servico.BI.Entidade
{
    public class ConstanteFacial
    {
        public enum Eventos
        {
            PortaAberta = 1,
            PortaFechada = 0,
            PortaViolada = 5,
        }
    }
}
