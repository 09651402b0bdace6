using DriverFaceService.Servico.Online;
using RegistroDriverFace;

namespace DriverFaceService.Servico.BI.Dominio
{
    public class CarregaInfo
    {

        /// <summary>
        /// Forwards the RegistroConf to the singleton Sistema's CarregarNomeMaquinaServidor and
        /// returns the RegistroConf it gives back.
        /// </summary>
        public RegistroConf CarregaNomeMaquinaServidor(RegistroConf registro) {

            return OnlineControllerFace.GetInstance().Sistema.CarregarNomeMaquinaServidor(registro);
        
        }

    }
}
