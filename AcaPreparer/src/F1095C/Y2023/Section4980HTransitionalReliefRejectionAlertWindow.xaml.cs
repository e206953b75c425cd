/*
 * Alert dialog that returns the user's decision through DialogResult, which the OK handler sets to
 * true and the Cancel handler sets to false before each closes the window for a ShowDialog caller.
 */
using System;
using System.Windows;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for Section4980HTransitionalReliefRejectionAlertWindow.xaml
    /// </summary>
    public partial class Section4980HTransitionalReliefRejectionAlertWindow : Window
    {
        public Section4980HTransitionalReliefRejectionAlertWindow()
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
        /// Called when the native window handle is created, which gives RemoveAll a window that
        /// already has one; the base call runs first so SourceInitialized still fires.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
