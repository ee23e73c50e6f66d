using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for AppController.xaml
    /// </summary>
    public partial class AppController : UserControl
    {
        /// <summary>
        /// Code-behind only loads the markup; the view has no logic of its own.
        /// </summary>
        public AppController()
        {
            InitializeComponent();
        }
    }
}
