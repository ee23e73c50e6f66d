/*
 * Loads the service ping view from its markup; this code-behind does nothing beyond calling
 * InitializeComponent.
 */
using JalteZa.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for ServicePing.xaml
    /// </summary>
    public partial class ServicePing : UserControl
    {
        public ServicePing()
        {
            InitializeComponent();
        }
    }
}
