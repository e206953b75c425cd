/*
 * Alert window that reports a two-way choice through DialogResult: true from OK and false from
 * Cancel, with each handler closing the window so a ShowDialog caller can read the answer.
 */
using System;
using System.Windows;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for CoveredIndividualRejectionAlertWindow1.xaml
    /// </summary>
    public partial class CoveredIndividualRejectionAlertWindow1 : Window
    {
        public CoveredIndividualRejectionAlertWindow1()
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
        /// Overridden to call RemoveAll at the point the window's native handle has been created,
        /// after the base class raises SourceInitialized.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowChromeSystemManager.RemoveAll(this);
        }

    }
}
