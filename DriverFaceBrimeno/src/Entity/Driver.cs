using System.Text.Json.Serialization;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// The driver as the platform knows it; read through System.Text.Json.
    /// </summary>
    public class Driver
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }
    }
}
