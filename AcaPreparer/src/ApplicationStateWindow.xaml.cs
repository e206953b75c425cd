/*
 * A diagnostic window that shows a text dump of the current settings and, when the preparer window
 * is open, that window's current company. The static Instance points to this window from
 * construction until it starts closing. Other code can use Instance to tell whether the window is
 * open.
 */
namespace AcaPreparer
{
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;
    using AcaSupport.Prototypes;
    using System.Runtime.ExceptionServices;

/// <summary>
/// Interaction logic for ApplicationStateWindow.xaml
/// </summary>
public partial class ApplicationStateWindow : Window
{
        public ViewModel Vm { get; set; }
        public static ApplicationStateWindow Instance { get; set; }

        public ApplicationStateWindow()
	    {
            this.InitializeComponent();

            Instance = this;

            Vm = new ViewModel() { SettingsText = BratalinSettings.DumpToString() };
            // The company is taken from the preparer window only once, here. Without a preparer
            // window there is nothing to show, so its tab is hidden.
            if (PreparerWindow.Instance != null)
                Vm.Company = PreparerWindow.Instance.Vm.CompanyVm.Company;
            else
                preparerWindowTab.Visibility = Visibility.Collapsed;

            DataContext = this;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Clearing the static reference makes the window count as closed for any code that
            // checks Instance.
            Instance = null;

        }


        /// <summary>
        /// These are dependency properties, so bindings through Vm update whenever a value is set
        /// after construction.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public Company Company
            {
                get { return (Company)GetValue(CompanyProperty); }
                set { SetValue(CompanyProperty, value); }
            }
            public static readonly DependencyProperty CompanyProperty =
                DependencyProperty.Register("Company", typeof(Company), typeof(ViewModel));

            public string SettingsText
            {
                get { return (string)GetValue(SettingsTextProperty); }
                set { SetValue(SettingsTextProperty, value); }
            }
            public static readonly DependencyProperty SettingsTextProperty =
                DependencyProperty.Register("SettingsText", typeof(string), typeof(ViewModel));
        }
    }
}
