/*
 * Empty base class that the view models below derive from; it adds nothing to ObservableObject.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalteZa.Core
{
    public class ViewModel : ObservableObject
    {
    }
}
