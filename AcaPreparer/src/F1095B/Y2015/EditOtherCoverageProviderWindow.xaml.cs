using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AcaSupport.F1095B;

namespace AcaPreparer.F1095B.Y2015
{
    /// <summary>
    /// Adds or edits one other coverage provider for OtherCoverageProvidersWindow. The fields are
    /// edited on a copy, so Cancel changes nothing; OK is refused while the EIN or the company name
    /// is empty or the EIN belongs to another provider of the list.
    /// </summary>
    public partial class EditOtherCoverageProviderWindow : Window
    {
        public enum EditOperation
        {
            Add,
            Edit
        }

        public CoverageProvider Provider { get; set; }

        private IEnumerable<CoverageProvider> m_otherProviders;

        public EditOtherCoverageProviderWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        /// <summary>
        /// Returns the provider added, or the edited provider with its new values; null when the
        /// dialog is cancelled.
        /// </summary>
        public CoverageProvider ShowDialog(EditOperation operation, CoverageProvider provider, ICollection<CoverageProvider> coverageProviders)
        {
            Title = operation == EditOperation.Add ? "Add Other Coverage Provider" : "Edit Other Coverage Provider";
            Provider = new CoverageProvider();
            if (provider != null)
            {
                Provider.Clone(provider);
            }
            m_otherProviders = coverageProviders.Where(cp => provider == null || cp.InternalId != provider.InternalId).ToList();

            DataContext = this;

            bool? windowResult = ShowDialog();
            if (windowResult == null || !(bool)windowResult)
            {
                return null;
            }

            if (provider == null)
            {
                return Provider;
            }

            provider.Clone(Provider);
            return provider;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string ein = (Provider.Ein ?? "").Trim();
            string message = null;
            if (ein == "" || string.IsNullOrWhiteSpace(Provider.CompanyName))
            {
                message = "Enter the EIN and the company name of the coverage provider.";
            }
            else if (m_otherProviders.Any(cp => (cp.Ein ?? "").Trim() == ein))
            {
                message = "Another coverage provider already has the EIN " + ein + ".";
            }

            if (message != null)
            {
                MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
