/*
 * A grid column for an employee's destination states. The display cell is a text block bound to
 * the entity's DestinationState string. The edit cell is a checkable list box built from
 * ItemsSource, and its checks are loaded later from the employee's comma-separated
 * DestinationState. Each list entry is enabled according to a helper computed per state. While the
 * dropdown is open, each change of checks writes the joined string back, records every added or
 * removed state in SessionEdits, and revalidates that employee's DestinationState.
 */
using WpfCollectionSelectors.Support.CustomControls;
using WpfCollectionSelectors.Support.Converters;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AcaSupport;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.Cells;
using WpfCollectionSelectors;
using WpfCollectionSelectors.Support.Converters;
using WpfCollectionSelectors.Support.CustomControls;

namespace AcaPreparer
{
    public class MyGridViewCheckableListComboBoxColumn : GridViewComboBoxColumn
    {
        private static readonly ListComboBoxItemDatasToSelectedDisplayTextConverter _listComboBoxItemDatasToSelectedDisplayTextConverter
            = new ListComboBoxItemDatasToSelectedDisplayTextConverter { EmptyDisplayText = "" };

        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof(string), typeof(MyGridViewCheckableListComboBoxColumn));

        public string ColumnCategory
        {
            get { return (string)GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {

            // Entries are saved with ", " but loaded by splitting on "," and trimming. A saved "A,
            // B" therefore reloads as the two entries A and B.
            var ret = new CheckableListComboBox
            {
                VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                ItemsSource = ItemsSource,
                SaveEntrySeparator = ", ",
                LoadEntrySeparator = ",",
                TrimEntriesOnLoad = true,
                FontWeight = FontWeights.Normal
            };

            // The employee is dynamic, so DestinationState is resolved at run time. Its value is
            // read now, and the queued load below uses this snapshot.
            dynamic emp = ((PreparerWindow.ViewModel.EmployeeViewModel)dataItem).Employee;
            string dState = (string)emp.DestinationState;


            // The load is queued on the dispatcher at DataBind priority, so it runs only after
            // this method has returned the element to the grid.
            Dispatcher.BeginInvoke(new Action(() => {
                ret.ResetEntries();

                // Each list entry maps to whether its check may be enabled, computed by the helper
                // with null as its second argument.
                ret.TryLoadFromSaveString(dState,
                    ListComboBoxItemData.SaveDataStyles.StringOnly,
                    ListManager.Instance.Lists["DestinationStates"]
                                        .ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null)));

                EventHandler<WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox.ChecksChangedEventArgs> handleChecksChanged
                    = (object s, WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox.ChecksChangedEventArgs e) => {
                        // Changes raised while the dropdown is closed are ignored. The handler is
                        // also attached only while the dropdown is open.
                        if (!ret.IsDropDownOpen) return;

                        // The whole selection is written back as one string, and each changed item
                        // is then recorded separately.
                        emp.DestinationState = ret.GetSaveString(ListComboBoxItemData.SaveDataStyles.StringOnly);

                        foreach (var c in e.CheckItems)
                        {
                            // A null NewValue becomes false, so it is treated as an uncheck and
                            // removes the state.
                            if (c.NewValue.GetValueOrDefault() == true)
                                SessionEdits.AddEmployeeDestinationState(emp, ((DestinationStateData)c.CheckItem).DestinationStateCode);
                            else
                                SessionEdits.RemoveEmployeeDestinationState(emp, ((DestinationStateData)c.CheckItem).DestinationStateCode);
                        }
                        // This revalidates only this employee's DestinationState field, against
                        // the company currently open in the preparer window.
                        ValidationManager.Instance.ValidateSpecificEmployeeData("DestinationState", PreparerWindow.Instance.Vm.CompanyVm.Company, emp, true);
                    };

                ret.DropDownOpened += (a, b) => {
                    ret.UpdateClcbItemsIsEnabledBindings();
                    // The same delegate instance is removed before it is added, so repeated
                    // openings leave exactly one subscription.
                    ret.ChecksChanged -= handleChecksChanged;
                    ret.ChecksChanged += handleChecksChanged;
                };

                ret.DropDownClosed += (a, b) => {
                    // Detaching on close means later check changes no longer write back or record
                    // edits.
                    ret.ChecksChanged -= handleChecksChanged;
                };

                ret.UpdateClcbIsEnabledBindings();


            }), System.Windows.Threading.DispatcherPriority.DataBind);

            return ret;
        }
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var textblock = new TextBlock
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Margin = new Thickness(2, 0, 0, 1)
            };

            // The display binds to Entity, while edits write to Employee through the dynamic
            // reference.
            AcaSupport.Entity o = ((PreparerWindow.ViewModel.EmployeeViewModel)(dataItem)).Entity;
            // NotifyOnTargetUpdated makes the text block raise TargetUpdated each time the shown
            // value changes.
            textblock.SetBinding(TextBlock.TextProperty, new Binding("DestinationState")
            {
                Source = o,
                NotifyOnTargetUpdated = true,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            return textblock;
        }
    }
}
