/*
 * Shows a log window that appends timestamped lines to its text box and echoes them to the
 * console; the constructor registers itself in Tooling.LogWindow, and closing only hides it.
 */
using System;
using System.ComponentModel;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow
    {
        public LogWindow()
        {
            this.InitializeComponent();
            SetWindowIcon.Run(this);
            Tooling.LogWindow = this;
            this.Vm = new ViewModel();
            this.DataContext = this;
        }

        public class ViewModel
        {
        }

        public ViewModel Vm { get; set; }

        public void AddDebugLine(string text)
        {
            Ui.Run(delegate
            {
                // hh is a 12-hour clock without AM/PM, so 13:05:00 shows as 01:05:00.
                this.textBox.AppendText(DateTime.Now.ToString("hh:mm:ss"));
                this.textBox.AppendText("  ");
                this.textBox.AppendText(text);
                this.textBox.AppendText("\r\n");
                this.textBox.ScrollToEnd();
                System.Console.WriteLine(text);
            });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the instance alive, so later lines still land in it.
            e.Cancel = true;
            Hide();
        }
    }
}
