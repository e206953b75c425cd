/*
 * A modal OK/Cancel dialog. When shown without an owner, it finds the currently active window and
 * disables it while the dialog is open, then re-enables it on close. The activeWindow field
 * carries that window from ShowDialog(Window) to the Loaded and Closing handlers. The field stays
 * null when an owner is given or no enabled active window exists, and then both handlers do
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace AcaPreparer
{
    public partial class RemoveEmployeeDeniedCorrections : Window
    {
        private Window activeWindow;

        public RemoveEmployeeDeniedCorrections()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        public bool? ShowDialog(Window owner)
        {
            if (owner == null)
            {
                // SingleOrDefault gives null when no window is active, and throws
                // InvalidOperationException if more than one window reports IsActive.
                activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

                if (activeWindow != null)
                {
                    if (activeWindow.IsEnabled)
                    {
                        activeWindow.IsEnabled = false;
                        activeWindow.Focusable = false;
                    }
                    else
                    {
                        // An already disabled window is dropped, so Closing will not re-enable a
                        // window this dialog did not disable.
                        activeWindow = null;
                    }
                }
            }
            else
            {
                // With an owner, placement relies on that owner, and no window is disabled by this
                // code.
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Owner = owner;
            }

            return ShowDialog();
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (activeWindow != null)
            {
                // Pulls the dialog to the front, since the window that was active has just been
                // disabled.
                Activate();
                Focus();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (activeWindow != null)
            {
                // Restores only the window this dialog disabled. This runs on OK, Cancel and any
                // other close.
                activeWindow.IsEnabled = true;
                activeWindow.Focusable = true;
            }
        }
    }
}
