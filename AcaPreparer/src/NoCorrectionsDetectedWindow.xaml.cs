/*
 * Asks, as a modal child of a given owner, whether to end the process when no corrections are
 * detected; the end-process button yields true and the return button false.
 */
using System;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for NoCorrectionsDetectedWindow.xaml
    /// </summary>
    public partial class NoCorrectionsDetectedWindow : Window
    {
        public NoCorrectionsDetectedWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        public bool ShowDialog(Window owner)
        {
            Owner = owner;
            bool? result = base.ShowDialog();
            // A null result, from closing the window without either button, maps to false.
            return result.HasValue && result.Value;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }

        private void ReturnButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void EndProcessButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
