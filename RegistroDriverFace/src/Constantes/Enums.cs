/*
 * Holds TipoProjeto, whose numbers are what Projeto stores in the registry.
 */
namespace RegistroDriverFace.Constantes
{
    class Enums
    {
        public Enums() { }
        public enum TipoProjeto
        {
            RondaX = 1,
            RondaXT = 2            
        }
    }
}
