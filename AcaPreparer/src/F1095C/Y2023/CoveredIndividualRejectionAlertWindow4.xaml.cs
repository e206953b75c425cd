/*
 * Two-button alert dialog: OkButton_Click sets DialogResult to true and CancelButton_Click sets it
 * to false, and each then closes the window so ShowDialog reports the choice.
 */
using System.Windows;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for CoveredIndividualRejectionAlertWindow4.xaml
    /// </summary>
    public partial class CoveredIndividualRejectionAlertWindow4 : Window
    {
        public CoveredIndividualRejectionAlertWindow4()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        /// <summary>
        /// True becomes the nullable bool that ShowDialog returns; the Cancel handler below yields
        /// false instead.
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
