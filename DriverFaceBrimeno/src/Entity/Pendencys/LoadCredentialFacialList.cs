namespace DriverFaceBrimeno.Entity.Pendencys
{
    /// <summary>
    /// Loads every person with photo onto one device.
    /// </summary>
    public class LoadCredentialFacialList
    {
        public int PendencyId { get; set; }
        public int ManagerDeviceId { get; set; }
    }
}
