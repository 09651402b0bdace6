/*
 * Wraps one pendency id whose JSON property name is always pendencyId, whatever the C# casing.
 */
using System.Text.Json.Serialization;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class PendencySuccess
    {
        [JsonPropertyName("pendencyId")]
        public int PendencyId { get; set; }

        /// <summary>
        /// A JSON deserializer uses this constructor to build the object.
        /// </summary>
        public PendencySuccess() {

        }
        public PendencySuccess(int pendency) {
            PendencyId = pendency;
        }
    }
}
