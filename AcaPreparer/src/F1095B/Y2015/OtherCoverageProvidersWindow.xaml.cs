/*
 * Lets the user add, edit and remove other coverage providers in a modal dialog, then writes the
 * result back to the caller's collection and to every employee of the company. Before showing,
 * each employee is linked to the internal id of the provider whose OcpId matches theirs. The
 * dialog works on a list of new provider objects, so the caller's data is untouched until OK. On
 * OK, the caller's collection is refilled from that list, and each employee's Ocp fields are
 * copied from the provider with the remembered internal id, or cleared if there is none. A
 * ViewModel dependency object carries the list and the button states, and reorderItems keeps the
 * list sorted by Ein.
 */
using AcaSupport.Prototypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaSupport.F1095B;

namespace AcaPreparer.F1095B.Y2015
{
    /// <summary>
    /// Interaction logic for OtherCoverageProvidersWindow.xaml
    /// </summary>
    public partial class OtherCoverageProvidersWindow : Window
    {
        public ViewModel Vm { get; set; }

        public OtherCoverageProvidersWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            //Remove the close, minimize, maximize buttons
            WindowChromeSystemManager.RemoveAll(this);
        }

        public bool ShowDialog(ICollection<CoverageProvider> coverageProviders, Company company)
        {
            // The link is keyed by InternalId rather than OcpId, so an employee follows their
            // provider even after the user edits the fields that GetOcpId is built from.
            // SingleOrDefault throws if two providers report the same OcpId.
            var employeesToProviderIds = new Dictionary<AcaSupport.F1095B.Y2015.Employee, string>();
            foreach (AcaSupport.F1095B.Y2015.Employee employee in company.Employees)
            {
                var provider = coverageProviders.Where(cp => cp.GetOcpId() == employee.OcpId).SingleOrDefault();
                if (provider == null)
                {
                    // An empty id means "no provider", and the employee's fields are cleared on
                    // OK.
                    employeesToProviderIds[employee] = "";
                }
                else
                {
                    employeesToProviderIds[employee] = provider.InternalId;
                }
            }

            // New CoverageProvider instances filled by Clone, so Edit and Remove act on these and
            // a Cancel discards them.
            var coverageProvidersClone = coverageProviders.Select(cp =>
            {
                var copy = new CoverageProvider();
                copy.Clone(cp);
                return copy;
            })
            .ToList();

            Vm = new ViewModel
            {
                CoverageProviders = new ObservableCollection<CoverageProvider>(coverageProvidersClone),
                IsAddEnabled = getIsAddEnabled(),
                IsEditEnabled = getIsEditEnabled(),
                IsRemoveEnabled = getIsRemoveEnabled()
            };

            // Sorts the initial list the same way every later change is sorted.
            reorderItems();

            // Bindings reach the list and button states through the Vm property of the window
            // itself.
            DataContext = this;

            HelpIntegration.HookUiHelp(this, true);

            // Blocks until the window closes. A null or false result returns false with neither
            // the providers nor the employees changed.
            bool? windowResult = ShowDialog();
            if (windowResult == null || !(bool)windowResult)
            {
                return false;
            }

            // The caller's collection is refilled in place rather than replaced, so any code
            // holding the same reference sees the edited list.
            coverageProviders.Clear();
            foreach (var provider in Vm.CoverageProviders)
            {
                coverageProviders.Add(provider);
            }

            foreach (AcaSupport.F1095B.Y2015.Employee employee in company.Employees)
            {
                var providerInternalId = employeesToProviderIds[employee];

                Action clearEmployeeInformation = () =>
                {
                    employee.OcpId = "";
                    employee.OcpEin = "";
                    employee.OcpCompanyName = "";
                    employee.OcpAdditionalCompanyName = "";
                    employee.OcpAddress1 = "";
                    employee.OcpAddress2 = "";
                    employee.OcpCity = "";
                    employee.OcpState = "";
                    employee.OcpZipCode = "";
                    employee.OcpForeignState = "";
                    employee.OcpForeignZip = "";
                    employee.OcpCountryCode = "";
                    employee.OcpContactPhone = "";
                    employee.OcpContactPhoneExt = "";
                };

                if (string.IsNullOrEmpty(providerInternalId))
                {
                    clearEmployeeInformation();
                }
                else
                {
                    // If the linked provider was removed in the dialog, no match is found and the
                    // employee's fields are cleared.
                    var provider = coverageProviders.Where(cp => cp.InternalId == providerInternalId).SingleOrDefault();
                    if (provider == null)
                    {
                        clearEmployeeInformation();
                    }
                    else
                    {
                        // Every Ocp field is overwritten from the provider. An employee whose
                        // provider was edited picks up the new values, for example a changed Ein.
                        employee.OcpId = provider.GetOcpId();
                        employee.OcpEin = provider.Ein;
                        employee.OcpCompanyName = provider.CompanyName;
                        employee.OcpAdditionalCompanyName = provider.AdditionalCompanyName;
                        employee.OcpAddress1 = provider.Address1;
                        employee.OcpAddress2 = provider.Address2;
                        employee.OcpCity = provider.City;
                        employee.OcpState = provider.State;
                        employee.OcpZipCode = provider.ZipCode;
                        employee.OcpForeignState = provider.ForeignState;
                        employee.OcpForeignZip = provider.ForeignZip;
                        employee.OcpCountryCode = provider.CountryCode;
                        employee.OcpContactPhone = provider.ContactPhone;
                        employee.OcpContactPhoneExt = provider.ContactPhoneExt;
                    }
                }
            }
            return true;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The edit window gets the current list and returns a new provider, or null when
            // nothing was added.
            var employeeToAdd = new EditOtherCoverageProviderWindow() { Owner = this }.ShowDialog(EditOtherCoverageProviderWindow.EditOperation.Add, null, Vm.CoverageProviders);

            if (employeeToAdd != null)
            {
                Vm.CoverageProviders.Add(employeeToAdd);
                // Selection is set after the reorder because reorderItems replaces the collection.
                // The added object itself is kept in the new collection, so selecting it still
                // works.
                reorderItems();

                CoverageProvidersListView.SelectedItem = employeeToAdd;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            dynamic selectedObject = CoverageProvidersListView.SelectedItem;

            // The selected provider is passed in for editing, and a non-null result triggers a
            // re-sort because the edit may have changed its Ein.
            if (new EditOtherCoverageProviderWindow() { Owner = this }.ShowDialog(EditOtherCoverageProviderWindow.EditOperation.Edit, selectedObject, Vm.CoverageProviders) != null)
            {
                reorderItems();
            }
        }

        /// <summary>
        /// Builds a new ObservableCollection ordered by Ein, descending, and assigns it to the
        /// dependency property so the bound list takes the new source. For Eins "12" and "34", "34"
        /// comes first. The selected item is saved and reassigned so the same provider stays
        /// selected after the swap.
        /// </summary>
        void reorderItems()
        {
            var saveSelected = CoverageProvidersListView.SelectedItem;
            Vm.CoverageProviders = new ObservableCollection<CoverageProvider>(Vm.CoverageProviders.OrderByDescending(m => m.Ein));
            CoverageProvidersListView.SelectedItem = saveSelected;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Remove is only enabled with a selection. Afterwards the first remaining item is
            // selected so Edit and Remove stay usable. An empty list leaves nothing selected, and
            // the selection handler then disables them.
            Vm.CoverageProviders.Remove((CoverageProvider)CoverageProvidersListView.SelectedItem);
            if (CoverageProvidersListView.Items.Count > 0)
            {
                CoverageProvidersListView.SelectedItem = CoverageProvidersListView.Items[0];
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        bool getIsRemoveEnabled()
        {
            return CoverageProvidersListView.SelectedItem != null;
        }

        bool getIsEditEnabled()
        {
            return CoverageProvidersListView.SelectedItem != null;
        }

        /// <summary>
        /// Adding has no precondition, so the Add button is always enabled.
        /// </summary>
        bool getIsAddEnabled()
        {
            return true;
        }

        /// <summary>
        /// Runs on every selection change, including those caused by reorderItems and by removal,
        /// so the button states follow the current selection.
        /// </summary>
        private void CoverageProvidersListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Vm.IsAddEnabled = getIsAddEnabled();
            Vm.IsEditEnabled = getIsEditEnabled();
            Vm.IsRemoveEnabled = getIsRemoveEnabled();
        }

        /// <summary>
        /// A DependencyObject, so bindings see changes to these properties, including a replaced
        /// CoverageProviders collection, without extra change notification.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register(nameof(CoverageProviders), typeof(ObservableCollection<CoverageProvider>), typeof(ViewModel));
            public ObservableCollection<CoverageProvider> CoverageProviders
            {
                get { return (ObservableCollection<CoverageProvider>)GetValue(CoverageProvidersProperty); }
                set { SetValue(CoverageProvidersProperty, value); }
            }

            public static readonly DependencyProperty IsAddEnabledProperty = DependencyProperty.Register(nameof(IsAddEnabled), typeof(bool), typeof(ViewModel));
            public bool IsAddEnabled
            {
                get { return (bool)GetValue(IsAddEnabledProperty); }
                set { SetValue(IsAddEnabledProperty, value); }
            }

            public static readonly DependencyProperty IsEditEnabledProperty = DependencyProperty.Register(nameof(IsEditEnabled), typeof(bool), typeof(ViewModel));
            public bool IsEditEnabled
            {
                get { return (bool)GetValue(IsEditEnabledProperty); }
                set { SetValue(IsEditEnabledProperty, value); }
            }

            public static readonly DependencyProperty IsRemoveEnabledProperty = DependencyProperty.Register(nameof(IsRemoveEnabled), typeof(bool), typeof(ViewModel));
            public bool IsRemoveEnabled
            {
                get { return (bool)GetValue(IsRemoveEnabledProperty); }
                set { SetValue(IsRemoveEnabledProperty, value); }
            }
        }
    }
}
