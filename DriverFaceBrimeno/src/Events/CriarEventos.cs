/*
 * Each method wraps its arguments in an EventArgs object and raises a single event through a
 * null-conditional Invoke. Handlers therefore run synchronously on the caller's thread before the
 * method returns. An exception thrown by a handler travels back to the caller, for example into
 * ProcessarPendencia's catch, which then skips the rest of that batch. Manager creates one
 * instance and hands it to every pendency service, so all of them reach the same subscribers.
 */
using DriverFaceBrimeno.Entity;
using DriverFaceBrimeno.Entity.Pendencys;

namespace DriverFaceBrimeno.Events
{
    /// <summary>
    /// The events through which the pendency services and the Manager hand their work to the
    /// driver. An event nobody subscribed to is raised into the void.
    /// </summary>
    public class CriarEventos
    {
        /// <summary>
        /// Raised by CleanUsers with the single user and card number to remove from a device.
        /// </summary>
        public event EventHandler<NotificarRemoverTodos>? OnCleanUsersDevice;
        /// <summary>
        /// This event and OnReceberDispositivo share one args type: this one sets only Devices, the
        /// other only Device and PendencyId, so a handler must read the field its event fills.
        /// </summary>
        public event EventHandler<NotificarRegistroDispositivo>? OnReceberDispositivos;
        public event EventHandler<NotificarRegistroDispositivo>? OnReceberDispositivo;
        public event EventHandler<NotificarAtualizacaoDispositivo>? OnAtualizarDispositivo;
        public event EventHandler<NotificarExcluirDispositivo>? OnDeletarDispositivo;
        /// <summary>
        /// Like the device pair, the single-person event fills Person and the list event fills
        /// listPerson.
        /// </summary>
        public event EventHandler<NotificarRegistroUsuario>? OnEnviarUsuariosFaciais;
        public event EventHandler<NotificarRegistroUsuario>? OnEnviarListaUsuariosFaciais;
        public event EventHandler<NotificarStatusDispositivo>? OnSolicitaStatusDispositivo;
        public event EventHandler<NotificarAtualizarRelogio>? OnAtualizarRelogioDispositivo;
        /// <summary>
        /// Blocking and ending an emergency share NotificarBloquearDispositivo; only the event
        /// raised tells them apart.
        /// </summary>
        public event EventHandler<NotificarBloquearDispositivo>? OnBloquearDispositivo;
        public event EventHandler<NotificarBloquearDispositivo>? OnDesativarEmergencia;
        public event EventHandler<NotificarStatusEntrada>? OnEstadoEmergencia;
        public event EventHandler<NotificarIncluirUsuarioFoto>? OnIncludeUsuarioFoto;
        public event EventHandler<NotificarListaLiberacao>? OnListaLiberacao;
        public event EventHandler<NotificarEnvioPessoasSemFoto>? OnEnviarSemFoto;
        public event EventHandler<EventArgs>? OnNotificarEquipamentosOnline;
        public event EventHandler<NotificarEventoColeta>? OnNotificarEventoColeta;
        public event EventHandler<NotificarAtualizaAreaControl>? OnAtualizarAreaControl;

        public void StatusDevice(int idDevice, bool status, int pendencyId)
        {
            // The args carry the device and pendency ids only.
            OnSolicitaStatusDispositivo?.Invoke(this, new NotificarStatusDispositivo { IdDevice = idDevice, PendencyId = pendencyId });
        }

        public void RegisterDevices(List<Device> devices)
        {
            // PendencyId stays 0, because the startup device list belongs to no pendency.
            OnReceberDispositivos?.Invoke(this, new NotificarRegistroDispositivo { Devices = devices });
        }

        public void RegisterDevices(Device device, int pendencyId)
        {
            OnReceberDispositivo?.Invoke(this, new NotificarRegistroDispositivo { Device = device, PendencyId = pendencyId });
        }

        public void UpdateDevice(Device device, int pendencyId)
        {
            OnAtualizarDispositivo?.Invoke(this, new NotificarAtualizacaoDispositivo { Device = device, PendencyId = pendencyId });
        }

        public void DeleteDevice(long idDevice, int pendencyId)
        {
            OnDeletarDispositivo?.Invoke(this, new NotificarExcluirDispositivo { IdDevice = idDevice, PendencyId = pendencyId });
        }

        /// <summary>
        /// The overload with one Person raises the per-person event; the overload with a list
        /// raises the list event.
        /// </summary>
        public void RegisterUsers(long idDevice, Person person, int pendencyId, bool ultimo)
        {
            OnEnviarUsuariosFaciais?.Invoke(this, new NotificarRegistroUsuario { IdDevice = idDevice, Person = person, PendencyId = pendencyId });
        }

        /// <summary>
        /// Manager raises this once per facial list of a batch, before EnviarSemFoto.
        /// </summary>
        public void RegisterUsers(long idDevice, List<Person> persons, int pendencyId)
        {
            OnEnviarListaUsuariosFaciais?.Invoke(this, new NotificarRegistroUsuario { IdDevice = idDevice, listPerson = persons, PendencyId = pendencyId });
        }

        public void CleanUsers(long idDevice, int idUser, int pendencyId, bool ultimo, string cardNumber)
        {
            OnCleanUsersDevice?.Invoke(this, new NotificarRemoverTodos { IdDevice = idDevice, IdUser = idUser, PendencyId = pendencyId, CardNumber = cardNumber });
        }

        public void SendDateTime(int idDevice, int pendencyId, List<DeviceGmt> gmt)
        {
            OnAtualizarRelogioDispositivo?.Invoke(this, new NotificarAtualizarRelogio { IdDevice = idDevice, PendencyId = pendencyId, Gmt = gmt });
        }

        public void IncluirCartao(int pendencyId, Person person, long idDevice, string cardNumber, bool ultimo)
        {
            OnIncludeUsuarioFoto?.Invoke(this, new NotificarIncluirUsuarioFoto { PendencyId = pendencyId, Person = person, IdDevice = idDevice, CardNumber = cardNumber });
        }

        /// <summary>
        /// Block is true to block; Manager passes false when it processes unblocks.
        /// </summary>
        public void BlockDevice(int idDevice, int pendencyId, bool block)
        {
            OnBloquearDispositivo?.Invoke(this, new NotificarBloquearDispositivo { IdDevice = idDevice, PendencyId = pendencyId, Block = block });
        }

        public void DesativarEmergencia(int idDevice, int pendencyId, bool block)
        {
            OnDesativarEmergencia?.Invoke(this, new NotificarBloquearDispositivo { IdDevice = idDevice, PendencyId = pendencyId, Block = block });
        }

        public void InputStatus(int dispositivo, int pendencyId)
        {
            // The device id is an int here, as NotificarStatusEntrada requires.
            OnEstadoEmergencia?.Invoke(this, new NotificarStatusEntrada { Dispositivo = dispositivo, idPendencia = pendencyId });
        }

        public void ListaLiberacao(long dispositivo, int pendencyId, List<AccessCard> cartoes)
        {
            // Manager raises this with the card list fetched for the device, empty when the reply
            // was null.
            OnListaLiberacao?.Invoke(this, new NotificarListaLiberacao { Dispositivo = dispositivo, idPendencia = pendencyId, ListaCartoes = cartoes });
        }

        public void EnviarSemFoto(long dispositivo, int qtdPessoasFoto)
        {
            // Manager passes the number of persons it fetched for the device.
            OnEnviarSemFoto?.Invoke(this, new NotificarEnvioPessoasSemFoto { dispositivo = dispositivo, QtdPessoasFoto = qtdPessoasFoto });
        }

        public void NotificarEquipamentosOnline()
        {
            // Carries no data, so EventArgs.Empty is used.
            OnNotificarEquipamentosOnline?.Invoke(this, EventArgs.Empty);
        }

        public void NotificarColeta(CollectEvent coleta)
        {
            OnNotificarEventoColeta?.Invoke(this, new NotificarEventoColeta { Coleta = coleta });
        }

        public void AtualizarAreaControl(int pendencyId, List<DeviceGmt> areas)
        {
            OnAtualizarAreaControl?.Invoke(this, new NotificarAtualizaAreaControl { idPendencia = pendencyId, AreasControl = areas });
        }
    }
}
