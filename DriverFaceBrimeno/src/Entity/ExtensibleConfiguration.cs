using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Driver-specific settings of a device, as key and value pairs.
    /// </summary>
    public class ExtensibleConfiguration
    {
        public List<ExtensibleProperty> extensiblePropertyList { get; set; }
    }
}
