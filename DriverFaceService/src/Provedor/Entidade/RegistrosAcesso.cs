namespace DriverFaceService.Provedor.Entidade
{
    /// <summary>
    /// The reader's sendlog: the records it logged and the index to acknowledge.
    /// </summary>
    public class RegistrosAcesso
    {
        public List<LogRecord> record { get; set; }
        public int logindex { get; set; }
    }

    /// <summary>
    /// One record of a sendlog: the card (0 for none), the reader's local time and the event.
    /// </summary>
    public class LogRecord
    {
        public long enrollid { get; set; }
        public string time { get; set; }
        public int @event { get; set; }
    }
}
