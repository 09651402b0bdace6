/*
 * Builds a setdevinfo command for server verification, door open time, sensor type and Wiegand
 * port. All values are fixed by the constructor, and MontarComando always throws, so only the
 * constructor and getCmd are used.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ServidorValida : Comandos
    {
        public string cmd { get; set; } = "setdevinfo";
        public int server_verify { get; }
        public int door_opentime { get; }
        public int door_sensor_type { get; }
        public int door_alarm_time { get; }
        public int wiegand_port { get; set; }

        public ServidorValida(int servidorValida, int tempoPorta, int tipoSensor)
        {
            this.cmd = "setdevinfo";
            this.server_verify = servidorValida;
            this.door_opentime = tempoPorta;            
            // Sensor types 1 and 2 set the alarm time one above the open time and wiegand_port to
            // 2; for example, (1, 5, 2) gives door_alarm_time 6. Any other type leaves
            // door_alarm_time and wiegand_port at 0.
            if (tipoSensor > 0 && tipoSensor <= 2)
            {
                door_alarm_time = tempoPorta + 1;
                wiegand_port = 2;
            }
            else {
                wiegand_port = 0;
            }
            this.door_sensor_type = tipoSensor;
        }       

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }
        public override T MontarComando<T>(object o)
        {
            throw new NotSupportedException();
        }
    }
}
