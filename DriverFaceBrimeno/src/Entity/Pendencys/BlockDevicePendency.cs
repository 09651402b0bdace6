namespace DriverFaceBrimeno.Entity.Pendencys
{
    /// <summary>
    /// Blocks one device.
    /// </summary>
    public class BlockDevicePendency
    {
        public int PendencyId { get; set; }
        public int DeviceId { get; set; }
    }
}
