/*
 * Names an origin, by type and id, whose stock value changed and which needs re-posting.
 */
namespace Domain.Evento
{
    public class EventoBO : BasicBO
    {
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
    }
}
