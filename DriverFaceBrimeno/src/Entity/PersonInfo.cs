using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// A person's cards, as looked up by person id.
    /// </summary>
    public class PersonInfo
    {
        public List<Card> cards { get; set; }
    }
}
