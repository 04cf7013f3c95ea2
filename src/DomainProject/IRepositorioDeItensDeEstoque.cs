/*
 * Finds a stock item by id. Callers treat null as an unregistered item.
 */
using Domain.Estoques;

namespace Domain
{
    public interface IRepositorioDeItensDeEstoque
    {
        ItemDeEstoqueBO Consulta(int id);
    }
}
