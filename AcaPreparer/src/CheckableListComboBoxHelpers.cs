using System.Windows.Data;
using System.Windows.Threading;

using System.Linq;

using WpfCollectionSelectors.Support.CustomControls;

namespace AcaPreparer
{
	public static class CheckableListComboBoxHelpers
	{
		public static void UpdateClcbIsEnabledBindings(this CheckableListComboBox instance)
		{
			instance.Dispatcher.Invoke(
				new System.Action(() =>
				{
					// Dispatcher.Invoke blocks the caller until the Render-priority work runs, so
					// the binding is in place when this method returns; from the UI thread the
					// delegate runs at once.
					Binding sb = new Binding("StateText") { Source = PreparerWindow.Instance.Vm.CompanyVm.Entity };
					Binding ib = new Binding("DoStateReporting") { Source = PreparerWindow.Instance.Vm.CompanyVm.Entity, Converter = new ValueMatchToBooleanConverter(), ConverterParameter = true.ToString() };
					// The multi-converter receives the StateText value first and the
					// DoStateReporting match second, so the order of the two Bindings.Add calls
					// below has to match the order the converter parameter expects.
					MultiBinding mb = new MultiBinding() { Converter = new DecisionTreeToStateControlEnabledStatusMultiConverter(), ConverterParameter = "StateText:IsAuthoritativeTransmittal;CheckAllStatesMode:Any" };
					mb.Bindings.Add(sb);
					mb.Bindings.Add(ib);
					BindingOperations.SetBinding(instance, ListComboBoxItemData.IsEnabledProperty, mb);
				}), DispatcherPriority.Render);
		}

		/// <summary>
		/// Loops through Items and apply decision tree rules to each item's IsEnabled bindings.
		/// Only needed for items that do not already have explicit bindings.
		/// </summary>
		/// <param name="instance"></param>
		public static void UpdateClcbItemsIsEnabledBindings(this CheckableListComboBox instance)
		{
			// BeginInvoke queues the work and returns at once, unlike the control-level method
			// above; if instance or its Dispatcher is null nothing is queued.
			instance?.Dispatcher?.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
			{
				// this should only apply to all items checked for null bindings on ListComboBoxItemData.IsEnabledProperty DependencyProperty.
				foreach (var lig in instance.ItemsSource.OfType<ListComboBoxItemData>().Select(li => new { ListComboBoxItem = li, BindingExpression = BindingOperations.GetBindingExpression(li, ListComboBoxItemData.IsEnabledProperty) }).Where(lig => lig.BindingExpression == null).ToList())
				{
					// The cast throws if ItemsSource holds a ListComboBoxItemData that is not a
					// DestinationStateData.
					var stateCode = ((DestinationStateData)lig.ListComboBoxItem).DestinationStateCode;
					// bind state control items (data) to decision tree state settings
					Binding itemBinding = new Binding("StateText") { Source = PreparerWindow.Instance.Vm.CompanyVm.Entity, Converter = new DecisionTreeToStateControlEnabledStatusConverter(), ConverterParameter = $"State:{stateCode}" };
					// Items that already carry any IsEnabled binding were filtered out, so calling
					// this again never replaces a binding and only fills in new items.
					BindingOperations.SetBinding(lig.ListComboBoxItem, ListComboBoxItemData.IsEnabledProperty, itemBinding);
				} // end foreach
			}));
		}
	}
}
