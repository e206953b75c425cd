/*
 * Dialog that closes with DialogResult true from OkButton_Click or false from CancelButton_Click,
 * and a ShowDialog caller receives that value as the return value.
 */
using System.Windows;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for CoveredIndividualRejectionAlertWindow3.xaml
    /// </summary>
    public partial class CoveredIndividualRejectionAlertWindow3 : Window
    {
        public CoveredIndividualRejectionAlertWindow3()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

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

        /// <summary>
        /// SourceInitialized marks the creation of the native window handle; the base call runs
        /// before RemoveAll so listeners to that event are still notified.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
