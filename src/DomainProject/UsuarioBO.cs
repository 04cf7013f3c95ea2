/*
 * A user that has only the base Id, repository and stamp.
 */
namespace Domain
{
    public class UsuarioBO : BasicBO
    {
    }
}
