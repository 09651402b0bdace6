/*
 * Card number and technology, both kept as strings.
 */
namespace DriverFaceBrimeno.Entity
{
    public class Card
    {
        public string cardNumber { get; set; }
        public string cardTechnology { get; set; }
    }
}
