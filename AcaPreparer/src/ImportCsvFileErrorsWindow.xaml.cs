/*
 * Shows a modal list of CSV import errors keyed by SSN and reports whether the user confirmed.
 * ShowDialog builds the view model from the error dictionary, binds the window to itself, and
 * blocks until OK or Cancel sets DialogResult and closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
    public partial class ImportCsvFileErrorsWindow : Window
    {
        public ViewModel Vm { get; set; }

        public ImportCsvFileErrorsWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        public bool ShowDialog(Dictionary<string, string> errors)
        {
            Func<string, string> makeSsn = e =>
            {
                var ssn = e.Trim();
                // Example: " 123456789 " trims to "123456789" and becomes "123-45-6789". A key of
                // any other length after trimming is shown trimmed but undashed.
                return ssn.Length == 9 ? ssn.Substring(0, 3) + "-" + ssn.Substring(3, 2) + "-" + ssn.Substring(5) : ssn;
            };

            this.Vm = new ViewModel
            {
                MappingErrors = errors.Select(e => new ViewModel.MappingError
                {
                    Ssn = makeSsn(e.Key),
                    Value = e.Value,
                })
                .ToList()
            };

            // Bindings resolve through the window's Vm property, so Vm is assigned before the
            // context is set.
            this.DataContext = this;

            var result = base.ShowDialog();
            // A null or false dialog result both mean the user did not confirm.
            return result.HasValue && result.Value;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowChromeSystemManager.RemoveAll(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public class ViewModel
        {
            public List<MappingError> MappingErrors { get; set; }

            public class MappingError
            {
                public string Ssn { get; set; }
                public string Value { get; set; }
            }
        }
    }
}
