namespace DriverFaceBrimeno.Entity
{
    /// <summary>
    /// The platform's answer to an access request.
    /// </summary>
    public class RespostaAcesso
    {
        public string accessType { get; set; }
        public int personId { get; set; }
        public bool personCheckLevel { get; set; }
        public long? currentOwnerLocation { get; set; }
    }
}
