/*
 * Response type that adds a nosenduser flag to RespostaComando.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    internal class RespostaComandoReg : RespostaComando
    {
        public bool nosenduser { get; set; }
    }
}
