/*
 * Chooses the style of each cell in the employee grid from the row's record state, the cell's
 * bound property, validation errors, cross-reference highlighting and change tracking. It resolves
 * the binding path to a plain property name, then works out a corrected flag. A dedicated
 * has-changed column takes that flag from whether the employee's covered individuals changed;
 * other cells take it from the record's added or modified state. The style is then picked in a
 * fixed order: disabled beats error, and error beats normal. Inside each group, highlighting and
 * the corrected flag select one of four variants, so twelve styles plus DeletedStyle are
 * reachable.
 */
using AcaSupport;
using static AcaPreparer.PreparerWindow.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    /// <summary>
    /// StyleSelector for each cell in Employee page grid.
    /// </summary>
    public class EmployeeGridCellStyleSelector : StyleSelector
    {
        #region Public Properties
        /// <summary>
        /// Normal Cell Style.
        /// </summary>
        public Style NormalStyle { get; set; }
        /// <summary>
        /// Normal Cell Style.
        /// </summary>
        public Style NormalCorrectedStyle { get; set; }
        /// <summary>
        /// Fields highlighted in cross-reference functionality Cell Style.
        /// </summary>
        public Style HighlightedStyle { get; set; }
        /// <summary>
        /// Fields highlighted in cross-reference functionality Cell Style.
        /// </summary>
        public Style HighlightedCorrectedStyle { get; set; }
        /// <summary>
        /// Validation Error Cell Style.
        /// </summary>
        public Style ErrorStyle { get; set; }
        /// <summary>
        /// Validation Error Cell Style.
        /// </summary>
        public Style ErrorCorrectedStyle { get; set; }
        /// <summary>
        /// Highlighted fields Validation Error Cell Style.
        /// </summary>
        public Style HighlightedErrorStyle { get; set; }
        /// <summary>
        /// Highlighted fields Validation Error Cell Style.
        /// </summary>
        public Style HighlightedErrorCorrectedStyle { get; set; }
        /// <summary>
        /// Disabled from editing by validation Cell Style.
        /// </summary>
        public Style DisabledStyle { get; set; }
        /// <summary>
        /// Disabled from editing by validation Cell Style.
        /// </summary>
        public Style DisabledCorrectedStyle { get; set; }
        /// <summary>
        /// Highlighted Disabled from editing by validation Cell Style.
        /// </summary>
        public Style HighlightedDisabledStyle { get; set; }
        /// <summary>
        /// Highlighted Disabled from editing by validation Cell Style.
        /// </summary>
        public Style HighlightedDisabledCorrectedStyle { get; set; }
        /// <summary>
        /// Style for records marked as deleted.
        /// </summary>
        public Style DeletedStyle { get; set; }
        #endregion
        #region Public Override Methods
        /// <summary>
        /// Choose Style for a cell based on its content and tracking status.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The item must be an EmployeeViewModel; any other type makes this cast throw
            // InvalidCastException.
            EmployeeViewModel entity = (EmployeeViewModel)item;

            // Deleted styling applies only while change tracking is enabled; with tracking off, a
            // deleted employee is styled like any other row.
            if (Entity.IsChangeTrackingEnabled && entity.Employee.AcdStatus == AcdStatus.Deleted)
            {
                return this.DeletedStyle;
            }
            else
            {
                GridViewCell cell = (GridViewCell)container;

                // Trimming to the last segment lets the name match tracked properties, disabled
                // fields, highlights and errors: "A.B.Name" becomes "Name", and a path without a
                // dot is kept whole.
                string property = cell.DataColumn.DataMemberBinding.Path.Path;
                int lastDotIndex = property.LastIndexOf(".");
                if (lastDotIndex > -1)
                {
                    property = property.Substring(lastDotIndex + 1);
                }

                // True means the corrected variant of whichever style group is chosen below; it
                // remains false whenever change tracking is off.
                bool isOrIsCorrectable = false;

                if (Entity.IsChangeTrackingEnabled)
                {
                    // This is an exact type comparison, so a column derived from
                    // MyGridViewHasChangedColumn does not take this branch. Because it is tested
                    // first, the column's flag ignores the employee's own added or modified state.
                    if (cell.DataColumn.GetType() == typeof(MyGridViewHasChangedColumn))
                    {
                        MyGridViewHasChangedColumn column = (MyGridViewHasChangedColumn)cell.DataColumn;
                        if (column != null)
                        {
                            // For the has-changed column, the flag mirrors whether the employee's
                            // covered individuals have changed, not any property of the employee.
                            isOrIsCorrectable = entity.Employee.HaveCoveredIndividualsChanged;
                        }
                    }
                    else if (entity.Employee.AcdStatus == AcdStatus.Added)
                    {
                        // Every cell of a newly added employee is treated as corrected.
                        isOrIsCorrectable = true;
                    }
                    else if (entity.Employee.AcdStatus == AcdStatus.Modified)
                    {
                        // SingleOrDefault throws if two tracked properties share this name; when
                        // none matches, the flag stays false.
                        var entityProperty = entity.Employee.Properties.Where(p => p.PropertyName == property).SingleOrDefault();
                        if (entityProperty != null)
                        {
                            // Any exception from IsCorrectable or GetHasChanged is swallowed,
                            // leaving the flag false so the cell falls back to the uncorrected
                            // style.
                            try
                            {
                                isOrIsCorrectable = entityProperty.IsCorrectable && entityProperty.GetHasChanged();
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // A disabled field keeps its disabled styling even if it has validation errors;
                // only highlighting and correction vary its look.
                if (entity.Entity.GetIsDisabledField(property))
                {
                    // Highlighting is decided by the trimmed property name being in the row's
                    // HighlightedProperties set, which the cross-reference feature fills.
                    if (entity.HighlightedProperties.Contains(property))
                    {
                        if (!isOrIsCorrectable)
                        {
                            return this.HighlightedDisabledStyle;
                        }
                        return this.HighlightedDisabledCorrectedStyle;
                    }
                    else
                    {
                        if (!isOrIsCorrectable)
                        {
                            return this.DisabledStyle;
                        }
                        else
                        {
                            return this.DisabledCorrectedStyle;
                        }
                    }
                }
                else
                {
                    // Errors are hidden while the cell is in edit mode or still has an editing
                    // element. Only errors whose StepIndex is at or before the current step count:
                    // at current step 2, an error from step 3 is ignored and one from step 2
                    // shows.
                    if (!cell.IsInEditMode && cell.GetEditingElement() == null && entity.ValidationErrors.Any(e => e.PropertyName == property && e.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex))
                    {
                        if (entity.HighlightedProperties.Contains(property))
                        {
                            if (!isOrIsCorrectable)
                            {
                                return this.HighlightedErrorStyle;
                            }
                            else
                            {
                                return this.HighlightedErrorCorrectedStyle;
                            }
                        }
                        else
                        {
                            if (!isOrIsCorrectable)
                            {
                                return this.ErrorStyle;
                            }
                            else
                            {
                                return this.ErrorCorrectedStyle;
                            }
                        }
                    }
                    else
                    {
                        // No applicable error: the cell gets one of the four normal variants,
                        // chosen by highlighting first and then by the corrected flag.
                        if (entity.HighlightedProperties.Contains(property))
                        {
                            if (!isOrIsCorrectable)
                            {
                                return this.HighlightedStyle;
                            }
                            else
                            {
                                return this.HighlightedCorrectedStyle;
                            }
                        }
                        else
                        {
                            if (!isOrIsCorrectable)
                            {
                                return this.NormalStyle;
                            }
                            else
                            {
                                return this.NormalCorrectedStyle;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
