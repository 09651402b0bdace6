namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// A device going online or offline, posted to the platform.
    /// </summary>
    public class Notification
    {
        public long deviceId { get; set; }
        public string date { get; set; }
        public int timezoneOffset { get; set; }
        public string status { get; set; }
        public string eventType { get; set; }
    }
}
