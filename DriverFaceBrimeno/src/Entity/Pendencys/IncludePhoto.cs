using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    /// <summary>
    /// Adds one person with photo and cards to a device.
    /// </summary>
    public class IncludePhoto
    {
        public int PendencyId { get; set; }
        public int PersonId { get; set; }
        public string PersonName { get; set; }
        public string PhotoUrl { get; set; }
        public List<Card> CardList { get; set; }
    }
}
