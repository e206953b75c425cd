/*
 * Yes/no alert dialog: OK sets DialogResult to true and Cancel sets it to false, and each then
 * closes the window, so a caller using ShowDialog gets the user's choice back as the return value.
 */
using System;
using System.Windows;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for AggregatedGroupRejectionAlertWindow.xaml
    /// </summary>
    public partial class AggregatedGroupRejectionAlertWindow : Window
    {
        public AggregatedGroupRejectionAlertWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// This runs once the native window handle exists, so RemoveAll is passed a window whose
        /// handle has already been created.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
