namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// One reader of a device: the facial reader or the badge reader.
    /// </summary>
    public class Reader
    {
        public int Id { get; set; }
        public string BiometricManufacturer { get; set; }
        public string ReaderTechnology { get; set; }
        public string ReaderDirection { get; set; }
        public long? AreaLeaving { get; set; }
    }
}
