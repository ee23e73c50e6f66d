/*
 * Holds the protocol choices Udp then Tcp as an observable list for binding.
 */
using System.Collections.ObjectModel;

namespace JalteZa.Observables
{
    public class MessagingProtocols : ObservableCollection<string>
    {
        public MessagingProtocols()
        {
            Add("Udp");
            Add("Tcp");
        }
    }
}
