namespace DriverFaceService.Facial.BI.Entidade
{
    /// <summary>
    /// The devinfo a reader sends with reg: what it holds, what it can hold and its firmware.
    /// </summary>
    public class InformacaoDispositivo
    {
        public int useduser { get; set; }
        public int usedface { get; set; }
        public int facesize { get; set; }
        public int usersize { get; set; }
        public string firmware { get; set; }
    }
}
