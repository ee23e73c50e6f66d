/*
 * Holds the messaging choices Udp then ComPort as an observable list for binding.
 */
using System.Collections.ObjectModel;

namespace JalteZa.Observables
{
    public sealed class MessagingTypes : ObservableCollection<string>
    {
        public MessagingTypes()
        {
            Add("Udp");
            Add("ComPort");
        }
    }
}
