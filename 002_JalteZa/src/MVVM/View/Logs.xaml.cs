using System.Windows;
using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for Logs.xaml
    /// </summary>
    public partial class Logs : Window
    {
        /// <summary>
        /// This view is a separate Window rather than a UserControl, so it opens on its own.
        /// </summary>
        public Logs()
        {
            InitializeComponent();
        }
    }
}
