using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalteZa.Core
{
    /// <summary>
    /// Raises PropertyChanged for the bindings of the views.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
