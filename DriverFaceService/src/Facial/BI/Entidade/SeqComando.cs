/*
 * Internal holder pairing a sequence number with device and command text.
 */
namespace DriverFaceService.Facial.BI.Entidade
{
    internal class SeqComando
    {
        public int sequencia { get; set; }
        public string equipamento { get; set; }
        public string comando { get; set; }
    }
}
