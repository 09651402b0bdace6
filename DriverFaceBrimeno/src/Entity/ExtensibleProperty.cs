/*
 * One key and value of a device's extensible configuration.
 */
namespace DriverFaceBrimeno.Entity
{
    public class ExtensibleProperty
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
