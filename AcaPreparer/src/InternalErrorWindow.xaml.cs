/*
 * A modal error dialog that holds an exception, supplied either to the constructor or to
 * ShowDialog(Exception). Ctrl+left-click anywhere in the window copies the exception's full text
 * to the clipboard. OK and Cancel set DialogResult to true or false.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace AcaPreparer
{
    public partial class InternalErrorWindow : Window
    {
        public Exception InternalException { get; private set; }

        public InternalErrorWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);

            // If no visible main window exists, the dialog is centered on the screen and listed in
            // the taskbar so it can still be found.
            if (Application.Current.MainWindow == null || Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                ShowInTaskbar = true;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        public InternalErrorWindow(Exception e) : this()
        {
            InternalException = e;
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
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
            WindowChromeSystemManager.RemoveAll(this);
        }

        /// <summary>
        /// Handled as a preview event so a click on any child control is caught too. The copy
        /// happens only on a single left-button release with Control held and an exception present,
        /// so plain clicks and double-clicks do nothing.
        /// </summary>
        void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (InternalException != null && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Released && e.ClickCount == 1)
                Clipboard.SetText(InternalException.ToString());
        }

        internal bool? ShowDialog(Exception e)
        {
            // Replaces any exception that was given to the constructor.
            InternalException = e;
            return ShowDialog();
        }
    }
}
