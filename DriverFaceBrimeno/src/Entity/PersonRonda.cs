namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// Person listed by the patrol system.
    /// </summary>
    public class PersonRonda
    {
    }
}
