using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Person sent to a reader; card is the one chosen among cardList.
    /// </summary>
    public class Person
    {
        public int personId { get; set; }
        public string name { get; set; }
        public string photoUrl { get; set; }
        public Card card { get; set; }
        public List<Card> cardList { get; set; }
        public int pendenciaID { get; set; }
    }
}
