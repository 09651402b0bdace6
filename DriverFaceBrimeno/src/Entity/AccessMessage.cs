namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Message shown on the reader for one access type.
    /// </summary>
    public class AccessMessage
    {
        public string AccessType { get; set; }
        public string Message { get; set; }
    }
}
