/*
 * Shows one state's employee-count page, reusing field layout tagged with federal property names.
 * At construction, tags for those count fields are rewritten to per-state property names built
 * from the state code, so the view model must be supplied first. Init later attaches the window
 * view model and makes the page its own DataContext. The copy button pulls the federal company
 * counts into the state entity and then revalidates that state's record.
 */
using AcaSupport;
using AcaSupport.F1095C.Y2023;
using AcaSupport.Prototypes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static AcaSupport.AcaSupportConstants.Codes;
using static AcaSupport.AcaSupportConstants.PropTags;
using Company = AcaSupport.F1095C.Y2023.Company;

namespace AcaPreparer.F1095C.Y2023
{
	/// <summary>
	/// Interaction logic for StatePageUiBase.xaml
	/// </summary>
	public partial class StatePageUiBase : Page, IStatePageUiNew, IPageSortHelper
	{
		/// <summary>
		/// Lists the 26 employee-count property names: 2 all-year values plus a full-time and total
		/// pair for each of 12 months. The list both drives the copy and identifies which tags to
		/// rename.
		/// </summary>
		private string[] copyableValuesFromFederal = new string[]
			{
				"AllYearFullTimeEmpCount",
				"AllYearTotalEmpCount",
				
				"JanFullTimeEmpCount",
				"JanTotalEmpCount",

				"FebFullTimeEmpCount",
				"FebTotalEmpCount",

				"MarFullTimeEmpCount",
				"MarTotalEmpCount",

				"AprFullTimeEmpCount",
				"AprTotalEmpCount",

				"MayFullTimeEmpCount",
				"MayTotalEmpCount",

				"JunFullTimeEmpCount",
				"JunTotalEmpCount",

				"JulFullTimeEmpCount",
				"JulTotalEmpCount",

				"AugFullTimeEmpCount",
				"AugTotalEmpCount",

				"SepFullTimeEmpCount",
				"SepTotalEmpCount",

				"OctFullTimeEmpCount",
				"OctTotalEmpCount",

				"NovFullTimeEmpCount",
				"NovTotalEmpCount",

				"DecFullTimeEmpCount",
				"DecTotalEmpCount"
				
			};
		bool m_isInitializing;
		
		Company Company => (Company) WindowVm.CompanyVm.Company;
		public PreparerWindow.ViewModel WindowVm { get; set; }
		public StatePageUiViewModel Vm { get; set; }

		public StatePageUiBase( StatePageUiViewModel vm )
		{
			InitializeComponent();

			// Vm must be set before PreparePropertyTags, because the tag rewrite reads
			// Vm.StateCode; InitializeComponent comes first so the XAML controls exist.
			Vm = vm;

			PreparePropertyTags();
		}


		public void Init( PreparerWindow.ViewModel windowVm )
		{
			m_isInitializing = true;

			IsEnabled = false;

			WindowVm = windowVm;

			var company = Company;

			// With the page as DataContext, XAML binds through its Vm and WindowVm properties.
			DataContext = this;

			IsEnabled = true;
		}

		private void Page_Loaded( object sender, RoutedEventArgs e )
		{
			HelpIntegration.HookUiHelp( this, true );

			// Loaded fires each time the page enters the visual tree, so unhooking here limits
			// help hooking to the first load.
			Loaded -= Page_Loaded;
		}
		
		public string PageName => Vm.StateDisplayName;

		private void TextBox_TextChanged( object sender, TextChangedEventArgs e )
		{
			Vm.HasChanged = true;
		}

		public event Action<bool, string> MonthlyValueChanged;

		private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
		{
			// False marks the change as non-federal, and the state code says which state changed.
			MonthlyValueChanged?.Invoke(false, Vm.StateCode);
		}

		private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e)
		{
			if (Vm?.Entity == null || WindowVm?.CompanyVm?.Entity == null)
				return;

			// Each count is copied by its unchanged name from the federal company entity into this
			// state's entity.
			foreach (var i in copyableValuesFromFederal)
				Vm.Entity.Set(i, WindowVm.CompanyVm.Entity.Get(i));

			// SingleOrDefault throws if more than one state info has this code and yields null if
			// none does.
			var item = WindowVm.CompanyVm.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(Vm.StateCode));
			ValidationManager.Instance.ValidateStateAleMemberInfoData(WindowVm.CompanyVm.Company, item);
		}

		/// <summary>
		/// A Tag holds entries separated by ';', each made of '|' fields, and only entries whose
		/// first field is PROP are considered. A listed property name, matched case-insensitively,
		/// is rewritten through the pattern {0}State{1}. For example, "PROP|JanTotalEmpCount" with
		/// state code CA fills the pattern to give "PROP|JanTotalEmpCountStateCA". Other entries
		/// keep their text, and the Tag is written back only when something changed.
		/// </summary>
		public void PreparePropertyTags()
		{
			foreach (FrameworkElement control in FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>())
			{
				var tag = control.Tag;
				if (tag != null)
				{
					var tags = tag.ToString().Split(";".ToCharArray());
					bool changed = false;
					for (int i = 0; i < tags.Length; i++)
					{
						var controlTags = tags[i].Split("|".ToCharArray());
						if (controlTags.Length == 0 || controlTags[0] != "PROP")
							continue;

						if (copyableValuesFromFederal.Contains(controlTags[1], StringComparer.InvariantCultureIgnoreCase))
						{
							controlTags[1] = "{0}State{1}".WithParams(controlTags[1], Vm.StateCode);
							tags[i] = string.Join("|", controlTags);
							changed = true;
						}
					}

					if (changed)
					{
						tag = string.Join(";", tags);
						control.Tag = tag;
					}
				}
			}
		}
	}
}
