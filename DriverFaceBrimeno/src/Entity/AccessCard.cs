namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Card allowed on a device, with its owner.
    /// </summary>
    public class AccessCard
    {
        public int OwnerId { get; set; }
        public long CardNumber { get; set; }
        public string Name { get; set; }
        public string CardTechnology { get; set; }
    }
}
