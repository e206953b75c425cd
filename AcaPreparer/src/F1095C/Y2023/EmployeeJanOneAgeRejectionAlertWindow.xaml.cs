using System.Windows;

namespace AcaPreparer.Versioned.F1095C.Y2023.Ui.Dialogs
{
    /// <summary>
    /// Interaction logic for EmployeeJanOneAgeRejectionAlertWindow.xaml
    /// </summary>
    public partial class EmployeeJanOneAgeRejectionAlertWindow : Window
    {
        public EmployeeJanOneAgeRejectionAlertWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        /// <summary>
        /// True tells the caller to make the change the OK line names.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
