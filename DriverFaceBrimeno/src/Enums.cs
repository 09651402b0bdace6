/*
 * Numeric codes naming the project kind and the database kind.
 */
namespace DriverFaceBrimeno
{
    class Enums
    {
        public enum TipoProjeto
        {
            DriverFacialSeniorX = 1,
            DriverRondaXT = 2
        }

        public enum TipoBanco
        {
            Sqlite = 1
        }
    }
}
