/*
 * Federal counterpart of the state page, with no state code. Init gives it a fresh empty view
 * model and rebinds the page to itself. Monthly edits raise MonthlyValueChanged with true and
 * "Federal", and ToString supplies "Federal" as its display text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Company = AcaSupport.F1095C.Y2023.Company;

namespace AcaPreparer.F1095C.Y2023
{
	/// <summary>
	/// Interaction logic for StatePageUiFederal.xaml
	/// </summary>
	public partial class StatePageUiFederal : Page, IStatePageUiNew
	{
		bool m_isInitializing;

		Company Company => (Company) WindowVm.CompanyVm.Company;
		public PreparerWindow.ViewModel WindowVm { get; set; }
		public StatePageUiViewModel Vm { get; set; }

		public event Action<bool, string> MonthlyValueChanged;

		public StatePageUiFederal()
		{
			InitializeComponent();
		}

		public void Init(PreparerWindow.ViewModel windowVm)
		{
			m_isInitializing = true;
			WindowVm = windowVm;
			var company = Company;
			IsEnabled = false;
			Vm = new StatePageUiViewModel();
			// Setting DataContext to the same page again would raise no change, so clearing it
			// first forces bindings to re-evaluate against the new Vm.
			DataContext = null;
			DataContext = this;
			IsEnabled = true;
		}

		private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
		{
			MonthlyValueChanged?.Invoke(true, "Federal");
		}

		private void Page_Loaded( object sender, RoutedEventArgs e )
		{
			HelpIntegration.HookUiHelp( this, true );

			Loaded -= Page_Loaded;
		}

		public override string ToString()
		{
			return "Federal";
		}
	}
}
