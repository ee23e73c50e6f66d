/*
 * Holds three calling device names in fixed order as a bindable list, with ConnectDisplay first.
 */
using System.Collections.ObjectModel;

namespace JalteZa.Observables
{
    public sealed class CallingDeviceTypes : ObservableCollection<string>
    {
        public CallingDeviceTypes()
        {
            Add("ConnectDisplay");
            Add("EnlightenCall");
            Add("EnlightenBroadcast");
        }
    }
}
