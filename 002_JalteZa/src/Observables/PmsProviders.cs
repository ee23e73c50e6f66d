/*
 * Holds two PMS provider names, added in fixed order at construction, as a bindable list.
 */
using System.Collections.ObjectModel;

namespace JalteZa.Observables
{
    public sealed class PmsProviders : ObservableCollection<string>
    {
        public PmsProviders()
        {
            Add("EmisWeb");
            Add("SystmOne");
        }
    }
}
