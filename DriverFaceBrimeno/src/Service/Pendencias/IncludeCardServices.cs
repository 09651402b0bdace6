/*
 * Adds cards to the device given by dispositivo, one IncluirCartao call per IncludeCard pendency.
 * Each card number is first looked up through CommunicationHTTP. A known person keeps its data but
 * gets a new card built from the pendency, and an unknown one is built from the pendency's owner
 * id. Returns the number of cards sent.
 */
using DriverFaceBrimeno.Entity;
using DriverFaceBrimeno.Entity.Pendencys;
using DriverFaceBrimeno.Events;

namespace DriverFaceBrimeno.Service.Pendencias
{
    public class IncludeCardServices : AbstractPendenciaService, IPendenciaServices
    {
        private CommunicationHTTP comHTTP;

        private CriarEventos createEvent;

        public IncludeCardServices(CommunicationHTTP comHTTP, CriarEventos createEvent)
        {
            this.comHTTP = comHTTP;
            this.createEvent = createEvent;
        }
        public int Execute(ReceivedPendencys pendencys, long dispositivo = 0)
        {
            int itens = 0;

            try
            {
                foreach (IncludeCard includeCard in pendencys.IncludeCard)
                {
                    // Blocks on the request; the device id is narrowed with Convert.ToInt32, which
                    // throws for values above the int range.
                    Person person = this.comHTTP.RequestPersonCard(Convert.ToInt32(dispositivo), includeCard.CardNumber).Result;

                    if (person == null)
                    {
                        person = new Person();
                        person.personId = includeCard.OwnerId;
                        person.photoUrl = "";
                        person.name = "Pessoa" + includeCard.OwnerId.ToString();
                        person.card = new Card();
                        person.card.cardNumber = includeCard.CardNumber;
                        person.card.cardTechnology = includeCard.CardTechnology;
                    } else
                    {
                        // Replaces any card the lookup returned, so the device always receives the
                        // pendency's number and technology.
                        person.card = new Card();
                        person.card.cardNumber = includeCard.CardNumber;
                        person.card.cardTechnology = includeCard.CardTechnology;
                    }

                    
                    person.pendenciaID = includeCard.PendencyId;

                    this.createEvent.IncluirCartao(person.pendenciaID, person, dispositivo, person.card.cardNumber, true);

                    // Counted after the call, so an item whose call throws is left out of the
                    // returned total, unlike the exclude services.
                    itens++;

                }


            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao processar pendência de excluir cartão. [Manager/PendencyExcludeCard]");
            }
            return itens;
        }
    }
}
