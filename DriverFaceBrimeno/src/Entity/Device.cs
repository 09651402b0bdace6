/*
 * A device as the platform returns it: Manager gets lists of these from ListDevice and hands them
 * to RegisterDevices, and single ones from RequestDevice. Network address, port and login sit here
 * next to the readers, access messages and extensible settings.
 */
using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Device registered on the platform, with its readers, access messages and extensible
    /// properties.
    /// </summary>
    public class Device
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }
        public string NetworkIdentification { get; set; }
        public int NetworkPort { get; set; }
        public bool Sincronized { get; set; }
        public bool Status { get; set; }
        public int Gmt { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public long AreaId { get; set; }
        public ExtensibleConfiguration extensibleConfiguration { get; set; }
        public List<Reader> Reader { get; set; }
        public List<AccessMessage> AccessMessage { get; set; }
    }
}
