/*
 * Base for business objects. It holds Id, a repository reference and a stamp, and raises
 * PropertyChanged only when Id or Repositorio actually change. Both enum helpers raise the same
 * event, using the enum member's name as the property name.
 */
using System.ComponentModel;

namespace Domain
{
    public abstract class BasicBO : INotifyPropertyChanged
    {
        private int id;
        protected IRepositorio repositorio;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id
        {
            get { return id; }
            set
            {
                // Assigning the current value raises no notification.
                if (id == value) return;

                id = value;

                NotificarModificacao("Id");
            }
        }

        public IRepositorio Repositorio
        {
            get { return repositorio; }
            set
            {
                // The comparison is by reference, so a different repository instance always
                // notifies.
                if (repositorio == value) return;

                repositorio = value;

                NotificarModificacao("Repositorio");
            }
        }

        public byte[] TimeStamp { get; set; }

        protected void NotificarModificacao(string propriedade)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        }

        protected void NotifiqueMudancaDePropriedade(Propriedade propriedade)
        {
            NotificarModificacao(propriedade.ToString());
        }

        protected void OnPropertyChanged(ObservedProperty propriedade)
        {
            NotificarModificacao(propriedade.ToString());
        }
    }
}
