using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// The patrol system's person list.
    /// </summary>
    public class People
    {
        public List<PersonRonda> listaPessoas { get; set; }
    }
}
