/*
 * Code-behind for the main window, where each navigation button's click handler colours its own
 * icon pink (#ec008c) and the other five grey (#404040). Exactly one icon therefore shows as
 * selected. The handlers change only icon fills.
 */
using System.Windows;
using System.Windows.Media;

namespace JalteZa {
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window {

        /// <summary>
        /// MainWindow Constructor
        /// </summary>
        public MainWindow()
        {
            // Loads the XAML and wires the named icons and click handlers; the icon fields are
            // null before this runs.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Each handler writes the same six fills, so a new button needs a line in every handler or
        /// its icon keeps a stale colour.
        /// </summary>
        private void homebutton_Click(object sender, RoutedEventArgs e)
        {
            // Setting all six icons clears the previous selection, whichever button was pressed
            // before.
            homeicon.Fill = CreateColour("#ec008c");
            settingsicon.Fill = CreateColour("#404040");
            connectedservicesicon.Fill = CreateColour("#404040");
            callingtestericon.Fill = CreateColour("#404040");
            activatoricon.Fill = CreateColour("#404040");
            pingicon.Fill = CreateColour("#404040");
        }

        private void settingsbutton_Click(object sender, RoutedEventArgs e)
        {
            homeicon.Fill = CreateColour("#404040");
            settingsicon.Fill = CreateColour("#ec008c");
            connectedservicesicon.Fill = CreateColour("#404040");
            callingtestericon.Fill = CreateColour("#404040");
            activatoricon.Fill = CreateColour("#404040");
            pingicon.Fill = CreateColour("#404040");
        }

        private void connectedservicesbutton_Click(object sender, RoutedEventArgs e)
        {
            homeicon.Fill = CreateColour("#404040");
            settingsicon.Fill = CreateColour("#404040");
            connectedservicesicon.Fill = CreateColour("#ec008c");
            callingtestericon.Fill = CreateColour("#404040");
            activatoricon.Fill = CreateColour("#404040");
            pingicon.Fill = CreateColour("#404040");
        }

        private void activatorbutton_Click(object sender, RoutedEventArgs e)
        {
            homeicon.Fill = CreateColour("#404040");
            settingsicon.Fill = CreateColour("#404040");
            connectedservicesicon.Fill = CreateColour("#404040");
            callingtestericon.Fill = CreateColour("#404040");
            activatoricon.Fill = CreateColour("#ec008c");
            pingicon.Fill = CreateColour("#404040");
        }
        
        private void pingbutton_Click(object sender, RoutedEventArgs e)
        {
            homeicon.Fill = CreateColour("#404040");
            settingsicon.Fill = CreateColour("#404040");
            connectedservicesicon.Fill = CreateColour("#404040");
            callingtestericon.Fill = CreateColour("#404040");
            activatoricon.Fill = CreateColour("#404040");
            pingicon.Fill = CreateColour("#ec008c");
        }

        private void callingtesterbutton_Click(object sender, RoutedEventArgs e)
        {
            homeicon.Fill = CreateColour("#404040");
            settingsicon.Fill = CreateColour("#404040");
            connectedservicesicon.Fill = CreateColour("#404040");
            callingtestericon.Fill = CreateColour("#ec008c");
            activatoricon.Fill = CreateColour("#404040");
            pingicon.Fill = CreateColour("#404040");
        }

        /// <summary>
        /// A brush from a "#rrggbb" colour.
        /// </summary>
        private static SolidColorBrush CreateColour(string hex)
        {
            // ConvertFromString returns an object, hence the cast; a new brush is made on every
            // call, so each click builds six brushes.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }
    }
}
