using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for Activators.xaml
    /// </summary>
    public partial class Activators : UserControl
    {
        /// <summary>
        /// The PMS provider picker and its choices are declared in the markup.
        /// </summary>
        public Activators()
        {
            InitializeComponent();
        }
    }
}
