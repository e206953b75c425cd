using System;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// The dashboard's password lookup when the employee forms were not e-filed.
    /// </summary>
    public partial class PasswordLookupUnavailableWindow : Window
    {
        public PasswordLookupUnavailableWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
