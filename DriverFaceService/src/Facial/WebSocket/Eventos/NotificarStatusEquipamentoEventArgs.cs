/*
 * Event data for a reader's connection state. Conectado is fixed at construction, and
 * ServiceEventos.NotificarStatusEquipamento builds it for OnNotificarStatusEquipamento.
 */
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarStatusEquipamentoEventArgs : EventArgs
    {
        private bool _conectado;
        public Mensagem Conexao { get; set; }
        public NotificarStatusEquipamentoEventArgs(bool conectado, Mensagem conexao)
        {
            _conectado = conectado;
            Conexao = conexao;
        }

        public bool Conectado
        {
            get => _conectado;
        }
    }
}
