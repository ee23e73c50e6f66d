using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for ConnectedServices.xaml
    /// </summary>
    public partial class ConnectedServices : UserControl
    {
        /// <summary>
        /// Code-behind only loads the markup; the view has no logic of its own.
        /// </summary>
        public ConnectedServices()
        {
            InitializeComponent();
        }
    }
}
