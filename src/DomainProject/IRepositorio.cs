/*
 * Groups the lookups that business objects need. The stock card and the movement reach items
 * through ItensDeEstoque.
 */
namespace Domain
{
    public interface IRepositorio
    {
        IRepositorioDeItensDeEstoque ItensDeEstoque { get; }
        IRepositorioDeLocaisDeArmazenagem LocaisDeArmazenagem { get; }
        IRepositorioDeAnosAgricolas AnosAgricolas { get; }
        IRepositorioDeSaldosDeEstoque SaldosDeEstoque { get; }
        IRepositorioDeUsuarios Usuarios { get; }
    }
}
