using DriverFaceService.Provedor;

namespace DriverFaceService.Servico
{
    /// <summary>
    /// Settings shared by the whole service, loaded by CarregarConfiguracoesGerais.
    /// </summary>
    public static class ConfiguracoesGerais
    {
        public static int PortaLeitorFacial { get; set; } = Constantes.PORTA_PADRAO_LEITOR_FACIAL;
    }
}
