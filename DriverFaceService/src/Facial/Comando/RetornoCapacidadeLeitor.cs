namespace DriverFaceService.Facial.Comando
{
    /// <summary>
    /// The reader's reply to getdevcap: users and faces held and the most it can hold.
    /// </summary>
    public class RetornoCapacidadeLeitor : IDisposable
    {
        public int useduser { get; set; }
        public int usersize { get; set; }
        public int usedface { get; set; }
        public int facesize { get; set; }

        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
