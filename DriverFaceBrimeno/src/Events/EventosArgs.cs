/*
 * Payloads of the CriarEventos events, plain property bags filled by the method that raises each
 * event. A property that method does not set keeps its default: null for objects and lists, 0 for
 * ids. Device ids are long in some types and int in others, matching the parameters of the raising
 * methods.
 */
using DriverFaceBrimeno.Entity;
using DriverFaceBrimeno.Entity.Pendencys;

namespace DriverFaceBrimeno.Events
{
    /// <summary>
    /// Shared by the list event, which sets Devices, and the single-device event, which sets Device
    /// and PendencyId.
    /// </summary>
    public class NotificarRegistroDispositivo : EventArgs
    {
        public Device Device { get; set; }
        public List<Device> Devices { get; set; }
        public int PendencyId { get; set; }
    }

    public class NotificarAtualizacaoDispositivo : EventArgs
    {
        public Device Device { get; set; }
        public int PendencyId { get; set; }
    }

    public class NotificarExcluirDispositivo : EventArgs
    {
        public long IdDevice { get; set; }
        public int PendencyId { get; set; }
    }

    public class NotificarStatusDispositivo : EventArgs
    {
        /// <summary>
        /// An int, unlike the long IdDevice of NotificarExcluirDispositivo.
        /// </summary>
        public int IdDevice { get; set; }
        public int PendencyId { get; set; }
    }

    /// <summary>
    /// Carries one user id and card number for removal from the device.
    /// </summary>
    public class NotificarRemoverTodos : EventArgs
    {
        public long IdDevice { get; set; }
        public int IdUser { get; set; }
        public int PendencyId { get; set; }
        public string CardNumber { get; set; }
    }

    /// <summary>
    /// Person is set by the single-person event, listPerson by the list event; the other stays
    /// null.
    /// </summary>
    public class NotificarRegistroUsuario : EventArgs
    {
        public long IdDevice { get; set; }
        public int PendencyId { get; set; }
        public Person Person { get; set; }
        public List<Person> listPerson { get; set; }
    }

    public class NotificarAtualizarRelogio : EventArgs
    {
        public int IdDevice { get; set; }
        public int PendencyId { get; set; }
        public List<DeviceGmt> Gmt { get; set; }
    }

    /// <summary>
    /// Used both for blocking and for ending an emergency; Block is the value passed by the caller.
    /// </summary>
    public class NotificarBloquearDispositivo : EventArgs
    {
        public int IdDevice { get; set; }
        public int PendencyId { get; set; }
        public bool Block { get; set; }
    }

    /// <summary>
    /// Dispositivo is an int, because the emergency timer unboxes it as one.
    /// </summary>
    public class NotificarStatusEntrada : EventArgs
    {
        public int Dispositivo { get; set; }
        public int idPendencia { get; set; }
    }

    public class NotificarIncluirUsuarioFoto : EventArgs
    {
        public long IdDevice { get; set; }
        public int PendencyId { get; set; }
        public Person Person { get; set; }
        public string CardNumber { get; set; }
    }

    public class NotificarListaLiberacao : EventArgs
    {
        public long Dispositivo { get; set; }
        public int idPendencia { get; set; }
        public List<AccessCard> ListaCartoes { get; set; }
    }

    /// <summary>
    /// QtdPessoasFoto holds the number of persons Manager fetched for the device.
    /// </summary>
    public class NotificarEnvioPessoasSemFoto : EventArgs
    {
        public long dispositivo { get; set; }
        public int QtdPessoasFoto { get; set; }
    }

    public class NotificarEventoColeta : EventArgs
    {
        public CollectEvent Coleta { get; set; }
    }

    public class NotificarAtualizaAreaControl : EventArgs
    {
        public int idPendencia { get; set; }
        public List<DeviceGmt> AreasControl { get; set; }
    }
}
