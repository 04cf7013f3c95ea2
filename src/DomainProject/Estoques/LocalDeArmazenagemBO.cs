/*
 * Storage location with a name and the key of its owning company.
 */
namespace Domain.Estoques
{
    public class LocalDeArmazenagemBO : BasicBO
    {
        public string Nome { get; set; }
        public int IdEmpresa { get; set; }
    }
}
