/*
 * A unit of measure identified by its abbreviation, such as KG.
 */
namespace Domain.Estoques
{
    public class UnidadeBO : BasicBO
    {
        public string Abreviatura { get; set; }
    }
}
