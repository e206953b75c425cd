/*
 * Shows a service-unavailable notice that the OK button closes; its hyperlink opens a fixed web
 * page.
 */
using System.Diagnostics;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for ServiceUnavailableWindow.xaml
    /// </summary>
    public partial class ServiceUnavailableWindow : Window
    {
        public ServiceUnavailableWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var process = new System.Diagnostics.Process();
            // Shell execution lets the URL open in its registered handler instead of being run as
            // an executable.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = "https://www.vendor.example/info/updates/tech-info/";
            process.Start();
        }
    }
}
