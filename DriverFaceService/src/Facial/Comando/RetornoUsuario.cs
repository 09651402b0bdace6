namespace DriverFaceService.Facial.Comando
{
    /// <summary>
    /// The reader's full reply to getuserinfo.
    /// </summary>
    public class RetornoUsuario : IDisposable
    {
        public string sn { get; set; }

        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
