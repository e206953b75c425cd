/*
 * Confirmation dialog with two exits: the OK handler sets DialogResult to true, the Cancel handler
 * sets it to false, and both close the window so that ShowDialog returns that value.
 */
using System;
using System.Windows;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for AuthoritativeTransmittalRejectionAlertWindow.xaml
    /// </summary>
    public partial class AuthoritativeTransmittalRejectionAlertWindow : Window
    {
        public AuthoritativeTransmittalRejectionAlertWindow()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so the window built from the XAML already
            // exists when SetWindowIcon.Run receives it.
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

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
