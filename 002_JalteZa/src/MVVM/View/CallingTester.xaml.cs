using JalteZa.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace JalteZa.MVVM.View
{
    /// <summary>
    /// Interaction logic for CallingTester.xaml
    /// </summary>
    public partial class CallingTester : UserControl
    {
        /// <summary>
        /// Both pickers are declared in markup; their items are not set in code here.
        /// </summary>
        public CallingTester()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A picked messaging type sets the fields that go with it.
        /// </summary>
        private void messagingtypepicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ViewModel.CallingTester)DataContext).SelectMessagingTypeCommand.Execute(null);
        }
    }
}
