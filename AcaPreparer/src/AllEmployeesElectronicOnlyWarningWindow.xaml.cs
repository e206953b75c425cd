/*
 * A modal OK/Cancel warning whose buttons set DialogResult to true or false before closing, so the
 * caller's ShowDialog returns that answer.
 */
using System;
using System.Windows;

namespace AcaPreparer
{
    public partial class AllEmployeesElectronicOnlyWarningWindow : Window
    {
        public AllEmployeesElectronicOnlyWarningWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs after the base call, once the native window handle exists, so the chrome call
            // has a window to act on.
            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
