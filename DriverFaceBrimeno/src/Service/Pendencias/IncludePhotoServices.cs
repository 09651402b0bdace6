/*
 * Registers people with their photos on the device given by dispositivo, in two passes.
 * BuildPersons walks every IncludePhoto pendency, rejecting each one without a usable card and
 * finalizing it as failed; RegisterPersons then sends the accepted people to
 * CriarEventos.RegisterUsers. Every rejection notice is therefore started before any registration
 * begins.
 */
using DriverFaceBrimeno.Entity;
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;
using System.Web;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class IncludePhotoServices : AbstractPendenciaService, IPendenciaServices
    {
        private CriarEventos createEvent;
        private CommunicationHTTP http;
        public IncludePhotoServices(CriarEventos createEvent, CommunicationHTTP http)
        {
            this.createEvent = createEvent;
            this.http = http;
        }
        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            return ProcessIncludePhoto(pendencys, dispositivo);
        }

        /// <summary>
        /// Returns the number of pendencies read, accepted or not; a registration failure is logged
        /// but does not lower it.
        /// </summary>
        public int ProcessIncludePhoto(ReceivedPendencys pendencys, long dispositivo)
        {
            int itens = 0;
            try
            {
                var persons = BuildPersons(pendencys, dispositivo, ref itens);

                RegisterPersons(persons, dispositivo);
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de inclusão. [Manager/PendencyIncludePhoto]");
            }
            return itens;
        }

        private void RegisterPersons(List<Person> persons, long dispositivo)
        {
            foreach (var person in persons)
            {
                // The last-item flag is raised for the last accepted person only.
                this.createEvent.RegisterUsers(dispositivo, person, person.pendenciaID, person == persons[^1]);
            }
        }

        /// <summary>
        /// itens rises for every pendency, so four pendencies with one rejected give itens 4 and
        /// three people to register.
        /// </summary>
        private List<Person> BuildPersons(ReceivedPendencys pendencys, long dispositivo, ref int itens)
        {
            var utils = new Utils();
            var personList = new List<Person>();

            foreach (var includePhoto in pendencys.IncludePhoto)
            {
                itens++;
                var person = CreateValidPerson(includePhoto, dispositivo, utils);
                if (person != null)
                {
                    personList.Add(person);
                }
            }

            return personList;
        }

        private Person? CreateValidPerson(IncludePhoto includePhoto, long dispositivo, Utils utils)
        {
            // Takes the first card with a non-blank number. A null CardList, or one holding only
            // blank numbers, leaves validCard null.
            var validCard = includePhoto.CardList?
                .FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.cardNumber));

            if (validCard == null)
            {
                utils.LogInfo($"A biometria de {includePhoto.PersonName} [id: {includePhoto.PersonId}] " +
                              $"não pôde ser inserida no dispositivo id {dispositivo} por causa de cartão inválido");
                // Reports the pendency as failed without waiting, since FinalizePendency is async
                // void.
                this.FinalizePendency(http, includePhoto.PendencyId, false);

                return null;
            }

            // Keeps the full card list next to the chosen card; pendenciaID carries the pendency
            // id through to RegisterUsers.
            return new Person
            {
                card = validCard,
                cardList = includePhoto.CardList,
                personId = includePhoto.PersonId,
                name = includePhoto.PersonName,
                photoUrl = includePhoto.PhotoUrl,
                pendenciaID = includePhoto.PendencyId
            };
        }
    }
}
