/*
 * One access made at a reader; Manager.NotificarAcesso posts a list of these, and the
 * JsonPropertyName attributes fix the camel-case names System.Text.Json writes.
 */
using System.Text.Json.Serialization;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// One access made at a reader, posted to the platform.
    /// </summary>
    public class NotificarAcesso
    {
        /// <summary>
        /// An int here, while DeviceEvent carries its device id as a long.
        /// </summary>
        [JsonPropertyName("deviceId")]
        public int DeviceId { get; set; }
        [JsonPropertyName("date")]
        public string Date { get; set; }
        [JsonPropertyName("timezoneOffset")]
        public int TimezoneOffset { get; set; }
        [JsonPropertyName("status")]
        public string Status { get; set; }
        [JsonPropertyName("accessType")]
        public string AccessType { get; set; }
        [JsonPropertyName("personId")]
        public int PersonId { get; set; }
        /// <summary>
        /// A long, matching the CardId sent in RequisicaoAcesso.
        /// </summary>
        [JsonPropertyName("cardId")]
        public long CardId { get; set; }
        [JsonPropertyName("creditRange")]
        public int CreditRange { get; set; }
        [JsonPropertyName("accessDirection")]
        public string AccessDirection { get; set; }
    }
}
