/*
 * A modal dialog that asks about distributed copies through three check-box groups.
 * ShowDialog(bool, bool, Dictionary) enables or disables the two check boxes, shows the window,
 * and then returns either null or a tuple of the user's choices.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace AcaPreparer
{
    public partial class DistributedCopiesWindow2 : Window
    {
        public DistributedCopiesWindow2()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }

        public Tuple<bool, bool, Dictionary<string, bool>> ShowDialog(bool isFedEnabled, bool isEmpEnabled, Dictionary<string, bool> areStatesEnabled)
        {
            fedCheckBox.IsEnabled = isFedEnabled;
            empCheckBox.IsEnabled = isEmpEnabled;

            // Cancel, or closing the window without OK, yields null rather than a tuple, so
            // callers must test for null.
            if (ShowDialog() != true)
                return null;

            // The check boxes must not be indeterminate here, because .Value on a null IsChecked
            // throws InvalidOperationException. The areStatesEnabled dictionary is handed back as
            // the same reference the caller passed in.
            return new Tuple<bool, bool, Dictionary<string, bool>>(fedCheckBox.IsChecked.Value, empCheckBox.IsChecked.Value, areStatesEnabled);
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
    }
}
