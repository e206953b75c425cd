/*
 * Supplies part of the employee editor: step numbers, a dependency-object view model holding the
 * lookup lists its bindings read, and the edit-preparation handler for check-box cells in its
 * grids. LoadDestinationStatesValues reads the window view model's StateFilings and replaces
 * DestinationStates with the states checked there. When a grid cell's CheckBox starts editing, the
 * handler wires key toggling, validation on check, and an enter-then-leave mouse sequence that
 * flips the box and notifies the row entity. The closures share the isMouseOver and detached
 * flags, and Unloaded removes the mouse handlers.
 */
using AcaPreparer;
using AcaSupport;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport.F1095C.Y2022;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System.Windows.Input;

namespace AcaPreparer.F1095C.Y2022
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Explicit values keep each step's integer fixed even if the members are reordered.
        /// </summary>
        public enum StepModes
        {
            ContactInfo = 0,
            CoveredIndividuals = 1,
            ElectronicDelivery = 2,
            Coverage = 3,
        }

        /// <summary>
        /// Deriving from DependencyObject gives each list change notification for bindings and ties
        /// the instance to the thread that created it.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            /// <summary>
            /// Each list is registered without metadata, so it reads null until code assigns a
            /// collection.
            /// </summary>
            public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
            public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
            public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
            public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
            public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
            public static readonly DependencyProperty DestinationStatesProperty = DependencyProperty.Register("DestinationStates", typeof(ObservableCollection<DestinationStateData>), typeof(EmployeeUi.ViewModel));

            public ObservableCollection<string> States
            {
                get { return (ObservableCollection<string>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            public ObservableCollection<string> CountryCodes
            {
                get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            public ObservableCollection<string> OfferOfCoverageCodes
            {
                get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
                set { SetValue(OfferOfCoverageCodesProperty, value); }
            }

            public ObservableCollection<string> SafeHarborCodes
            {
                get { return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty); }
                set { SetValue(SafeHarborCodesProperty, value); }
            }

            public ObservableCollection<string> Months
            {
                get { return (ObservableCollection<string>)GetValue(MonthsProperty); }
                set { SetValue(MonthsProperty, value); }
            }

            public ObservableCollection<string> MonthNumbers
            {
                get { return (ObservableCollection<string>)GetValue(MonthNumbersProperty); }
                set { SetValue(MonthNumbersProperty, value); }
            }

            public ObservableCollection<DestinationStateData> DestinationStates
            {
                get { return (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty); }
                set { SetValue(DestinationStatesProperty, value); }
            }

            /// <summary>
            /// Builds every destination state from three lists in ListManager, then keeps those
            /// that have a checked state filing with the same code, compared ignoring case; a null
            /// IsChecked counts as unchecked. For example, with filings "ca" checked and "NY"
            /// unchecked, only the entry whose code is "CA" remains, in the order of the full list.
            /// </summary>
            public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm)
            {
                var allStates = DestinationStateData.GetDestinationStateDatas(
                    ListManager.Instance.Lists["DestinationStates"],
                    ListManager.Instance.Lists["DestinationStateNames"],
                    ListManager.Instance.Lists["DestinationStateDisplayNames"],
                    null);

                var filedStates = allStates.Where(dsd => windowVm.StateFilings.Any(sf =>
                    sf.IsChecked.GetValueOrDefault() &&
                    sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase)));

                // A new collection replaces the old one, so bindings see the filtered set through
                // the dependency property rather than through item changes.
                DestinationStates = new ObservableCollection<DestinationStateData>(filedStates);
            }
        }

        /// <summary>
        /// Runs when a cell starts editing; only a CheckBox editor gets the handlers below.
        /// </summary>
        private void CheckBoxGrid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            var checkBox = e.EditingElement as CheckBox;
            if (checkBox == null)
            {
                return;
            }

            checkBox.KeyDown += (s, e2) =>
            {
                // Pressing the top-row 1 key or X toggles the box.
                if (e2.Key == Key.D1 || e2.Key == Key.X)
                {
                    checkBox.IsChecked = !checkBox.IsChecked.Value;
                }
            };
            // Only Checked is attached, so validation runs when a box becomes checked, not when it
            // is cleared. The two employee grids validate the selected employee, and every other
            // grid validates the selected covered individual.
            checkBox.AttachEvent(CheckBox.CheckedEvent, (s2, e2) =>
                {
                    var grid = (RadGridView)e.Column.DataControl;
                    if (grid == leftGrid || grid == rightGrid)
                    {
                        validateSelectedEmployee();
                    }
                    else
                    {
                        validateSelectedCoveredIndividual();
                    }
                });

            var parent = FindVisualTree.GetVisualParent<GridViewCell>(checkBox);
            // A disabled box ignores direct clicks while its cell is in edit mode, but the leave
            // handler below still sets IsChecked in code.
            checkBox.IsEnabled = !parent.IsInEditMode;
            // These locals are shared by the closures below; detached is set on unload so the
            // delayed setup attaches nothing afterwards.
            var isMouseOver = false;
            var detached = false;
            MouseEventHandler leaveHandler = null;
            MouseEventHandler enterHandler = (sender2, e2) =>
            {
                isMouseOver = true;
            };
            parent.MouseEnter += enterHandler;
            // The leave handler is attached only after a 1 ms delay, so a MouseLeave raised before
            // then is not handled.
            TimeoutActions.RunOnTimeout(TimeSpan.FromMilliseconds(1), () =>
            {
                if (detached)
                {
                    return;
                }
                leaveHandler = (sender2, e2) =>
                {
                    // A leave counts only after the pointer has entered the cell.
                    if (isMouseOver)
                    {
                        // The value at leave time is kept so the delayed toggle happens only if
                        // nothing else changed the box within 10 ms. For example, a box that is
                        // false at leave and still false after 10 ms becomes true, but a key press
                        // that already made it true leaves it true.
                        var oldValue = checkBox.IsChecked == true;
                        // Whether or not the box was flipped, the timeout then reports the current
                        // value to the row's entity under the column's bound path; the row's
                        // DataContext must be an EntityViewModel.
                        TimeoutActions.RunOnTimeout(TimeSpan.FromMilliseconds(10), () =>
                        {
                            if (isMouseOver && checkBox.IsChecked == oldValue)
                            {
                                checkBox.IsChecked = !checkBox.IsChecked;
                                // Writes the flipped value to the bound source at once; when
                                // IsChecked has no binding, the ?. skips this.
                                checkBox.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
                            }

                            ((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity
                                .FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
                                    checkBox.IsChecked);

                        });
                    }

                };
                parent.MouseLeave += leaveHandler;
            });
            // Unloading removes both mouse handlers from the cell and stops a still-pending setup
            // from attaching the leave handler.
            checkBox.Unloaded += (s3, e3) =>
            {
                detached = true;
                parent.MouseEnter -= enterHandler;
                if (leaveHandler != null)
                {
                    parent.MouseLeave -= leaveHandler;
                }
            };
        }
    }
}
