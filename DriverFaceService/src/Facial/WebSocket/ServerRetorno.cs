/*
 * Publishes reader events to the rest of the service: each Notificar method wraps its arguments in
 * an event-args object and raises the matching event. The sender passed is the Type object of
 * ComunicacaoLeitor, not this instance, so handlers cannot use sender to tell ServerRetorno
 * objects apart. Five of the declared events have no raising method in this class.
 */
using DriverFaceService.Facial.WebSocket.Eventos;
using DriverFaceService.Servico.Online;
using System;

namespace DriverFaceService.Facial.WebSocket
{
    public class ServerRetorno
    {
        public event EventHandler<NotificarStatusEquipamentoEventArgs> OnNotificarStatusEquipamento;
        public event EventHandler<NotificarAddEquipamento> OnNotificarAddEquipamento;
        public event EventHandler<NotificarCadastroUsuario> OnNotificarCadastroUsuario;
        public event EventHandler<NotificarRetornoUsuario> OnNotificarRetornoUsuario;
        public event EventHandler<NotificarRetornoNovoUsuario> OnNotificarRetornoNovoUsuario;
        public event EventHandler<NotificarConsultaLista> OnNotificarConsultaLista;
        public event EventHandler<NotificarHabilitarDispositivo> OnNotificarHabilitarDispositivo;
        public event EventHandler<NotificarErro> OnNotificarErro;


        public void NotificarStatusEquipamento(bool conectado, Mensagem msg)
        {
            NotificarStatusEquipamentoEventArgs retorno = new NotificarStatusEquipamentoEventArgs(conectado, msg);
            this.OnNotificarStatusEquipamento?.Invoke(typeof(ComunicacaoLeitor), retorno);
        }

        public void NotificarHabilitarDispositivo(bool habilitar, Mensagem msg)
        {
            NotificarHabilitarDispositivo retorno = new NotificarHabilitarDispositivo(habilitar, msg);

            // With no subscribers, this null check and the ?.Invoke form used by the other methods
            // both make the call do nothing.
            if (OnNotificarHabilitarDispositivo != null)
                OnNotificarHabilitarDispositivo(typeof(ComunicacaoLeitor), retorno);
        }

        public void NotificarErro(bool conectado, Mensagem conexao)
        {
            NotificarErro retorno = new NotificarErro(conectado, conexao);
            this.OnNotificarErro?.Invoke(typeof(ComunicacaoLeitor), retorno);
        }

    }
}
