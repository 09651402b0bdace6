namespace DriverFaceBrimeno.Entity.Pendencys
{
    /// <summary>
    /// Key and value pair of status text.
    /// </summary>
    public class Status
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
