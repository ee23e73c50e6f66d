/*
 * Holds the two call targets, Device then Service, as a bindable list.
 */
using System.Collections.ObjectModel;

namespace JalteZa.Observables
{
    public sealed class CallTypes : ObservableCollection<string>
    {
        public CallTypes()
        {
            Add("Device");
            Add("Service");
        }
    }
}
