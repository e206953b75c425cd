using System;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// Start Over with no import file (StartOver): there is nothing to erase.
    /// </summary>
    public partial class StartingOverWindow : Window
    {
        public StartingOverWindow()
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
