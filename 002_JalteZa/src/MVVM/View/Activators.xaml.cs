using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for Activators.xaml
    /// </summary>
    public partial class Activators : UserControl
    {
        /// <summary>
        /// The call type picker is declared in the markup with no items set.
        /// </summary>
        public Activators()
        {
            InitializeComponent();
        }
    }
}
