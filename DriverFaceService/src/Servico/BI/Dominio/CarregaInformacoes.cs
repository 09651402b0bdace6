using DriverFaceService.Servico.Online;

namespace DriverFaceService.Servico.BI.Dominio
{
    public class CarregaInformacoes
    {

       /// <summary>
       /// Forwards the RegistroConf to the singleton Sistema's CarregarConfiguracoesGerais and
       /// returns its boolean result.
       /// </summary>
       public bool CarregaConfiguracoesGerais(RegistroDriverFace.RegistroConf registro) {
            return OnlineControllerFace.GetInstance().Sistema.CarregarConfiguracoesGerais(registro);
        }


    }
}
