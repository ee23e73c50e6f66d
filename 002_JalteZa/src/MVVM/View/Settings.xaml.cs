using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Holds the settings toggles and pickers; this constructor only loads them.
        /// </summary>
        public Settings()
        {
            InitializeComponent();
        }
    }
}
