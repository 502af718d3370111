using System.Windows;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog
    {
        /// <summary>
        /// Defines the dialog for the Options UI of the TestStand plugin.
        /// </summary>
        public OptionsDialog()
        {
            // InitializeComponent must run first so that the named controls exist before they are
            // used.
            InitializeComponent();

            // Center the dialog on the screen.
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // All option bindings come from this view model. The OK button only closes the dialog,
            // so nothing is saved in this class.
            DataContext = new OptionsDialogViewModel();

        }

        #region UI event handlers

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion UI event handlers
    }
}
