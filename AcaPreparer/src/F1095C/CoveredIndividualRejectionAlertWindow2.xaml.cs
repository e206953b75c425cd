using System.Windows;

namespace AcaPreparer.F1095C
{
    /// <summary>
    /// Interaction logic for CoveredIndividualRejectionAlertWindow2.xaml
    /// </summary>
    public partial class CoveredIndividualRejectionAlertWindow2 : Window
    {
        public CoveredIndividualRejectionAlertWindow2()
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
