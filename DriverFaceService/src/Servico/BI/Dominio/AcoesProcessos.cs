using DriverFaceService.Servico.BI.Entidade;
using DriverFaceService.Servico.Online;
using System.Collections.Generic;

namespace DriverFaceService.Servico.BI.Dominio
{
    public class AcoesProcessos
    {
        /// <summary>
        /// Gets the reader list from the OnlineControllerFace singleton's Sistema, passing -1 to
        /// Leitores.
        /// </summary>
        public List<LeitorFacial> Leitores()
        {
            return OnlineControllerFace.GetInstance().Sistema.Leitores(-1);
        }
    }
}
