/*
 * Returns the user of the current session.
 */
namespace Domain
{
    public interface IRepositorioDeUsuarios
    {
        UsuarioBO ConsultaUsuarioDaSessao();
    }
}
