/*
 * Event data with an enabled flag that is read-only after construction and a settable connection,
 * typed for ServiceEventos.OnNotificarHabilitarDispositivo.
 */
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarHabilitarDispositivo : EventArgs
    {
        private bool _habilitado;
        public Mensagem Conexao { get; set; }
        public NotificarHabilitarDispositivo(bool habilitado, Mensagem conexao)
        {
            _habilitado = habilitado;
            Conexao = conexao;
        }

        public bool Habilitado
        {
            get => _habilitado;
        }
    }
}
