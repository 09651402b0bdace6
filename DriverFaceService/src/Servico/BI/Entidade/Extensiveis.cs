/*
 * Enums for a reader's server validation mode, equipment type and door sensor type;
 * TipoEquipamento on LeitorFacial uses Tipo, whose values start at 7.
 */
namespace DriverFaceService.Servico.BI.Entidade
{
    public class Extensiveis
    {
        public enum ServidorValida
        {
            OFFLINE = 0,
            ONLINE = 1,
            ONLINEOFFLINE = 2
        }

        public enum Tipo
        {
            Catraca_Easy = 7,
            Porta = 8,
        }

        public enum TipoSensor
        {
            Sem_Sensor_Porta = 0,
            NormalmenteFechado = 1,
            NormalmenteAberto = 2,
        }
    }
}
