/*
 * Finds a storage place by its id.
 */
using Domain.Estoques;

namespace Domain
{
    public interface IRepositorioDeLocaisDeArmazenagem
    {
        LocalDeArmazenagemBO ConsultaLocal(int id);
    }
}
