using System.Text.Json.Serialization;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Asks the platform whether the card may pass at the given reader.
    /// </summary>
    public class RequisicaoAcesso
    {
        [JsonPropertyName("deviceId")]
        public int DeviceId { get; set; }
        [JsonPropertyName("cardId")]
        public long CardId { get; set; }
    }
}
