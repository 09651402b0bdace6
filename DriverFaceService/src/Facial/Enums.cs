/*
 * Holds project types and the backupnum codes that ServiceComando converts to strings to route
 * "senduser" messages.
 */
namespace DriverFaceService.Facial
{
    public class Enums
    {
        public enum TipoProjeto
        {
            RondaX = 1,
            RondaXT = 2
        }

        public enum BackupNum
        {
            TodosDados = 0,
            Senha = 10,
            Cartao = 11,
            Foto = 50,
            Todos = 13
        }

    }
}
