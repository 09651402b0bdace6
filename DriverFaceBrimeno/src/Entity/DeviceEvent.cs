using System.Text.Json.Serialization;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// A door event of a device, posted to the same endpoint as Notification.
    /// </summary>
    public class DeviceEvent
    {
        [JsonPropertyName("deviceId")]
        public long DeviceId { get; set; }
        [JsonPropertyName("date")]
        public string Date { get; set; }
        [JsonPropertyName("timezoneOffset")]
        public int TimezoneOffset { get; set; }
        [JsonPropertyName("eventType")]
        public string EventType { get; set; }
    }
}
