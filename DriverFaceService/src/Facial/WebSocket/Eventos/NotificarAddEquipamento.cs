/*
 * Event data pairing a connection with an IP string. Ip is read-only and set once through the
 * constructor.
 */
namespace DriverFaceService.Facial.WebSocket.Eventos
{
    public class NotificarAddEquipamento : EventArgs
    {
        private string _ip;
        public Mensagem Conexao { get; set; }
        public NotificarAddEquipamento(Mensagem conexao, string ip)
        {
            Conexao = conexao;
            _ip = ip;
        }

        public string Ip
        {
            get => _ip;
        }
    }
}
