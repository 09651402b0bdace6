using System.Text.Json.Serialization;

namespace DriverFaceService.Provedor.Entidade
{
    /// <summary>
    /// The reader's reply to getalllog: one batch of stored records, empty when none is left.
    /// </summary>
    public class RespostaLogsAcesso : IDisposable
    {
        [JsonPropertyName("record")]
        public List<RegistroLog> Record { get; set; }

        public void Dispose()
        {
            this.Record = null;
            System.GC.SuppressFinalize(this);
        }
    }

    public class RegistroLog
    {
        [JsonPropertyName("time")]
        public string Time { get; set; }
        [JsonPropertyName("enrollid")]
        public long EnrollId { get; set; }
    }
}
