using System;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// Start Over after an e-file (StartOver): an e-filed filing is not erased.
    /// </summary>
    public partial class DeleteFilingWindow : Window
    {
        public DeleteFilingWindow()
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
