/*
 * Shared stock position: item, place, lot and quantity. The lot may be null, as with the residue
 * in the example.
 */
namespace DataTransfer.DTO
{
    public class EstoqueDTO
    {
        public ItemDeEstoqueDTO ItemDeEstoque { get; set; }
        public LocalDeArmazenagemDTO LocalDeArmazenagem { get; set; }
        public string NumeroDoLote { get; set; }
        public decimal Quantidade { get; set; }
    }
}
