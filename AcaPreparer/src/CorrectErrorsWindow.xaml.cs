using System.Windows;

namespace AcaPreparer
{
    public partial class CorrectErrorsWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the CorrectErrorsWindow.
        /// </summary>
        public CorrectErrorsWindow()
        {
            InitializeComponent();
            // Gives this window the same icon as the application's other windows.
            SetWindowIcon.Run(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
