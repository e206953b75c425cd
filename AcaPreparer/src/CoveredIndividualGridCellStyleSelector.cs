/*
 * Chooses the style of each cell in the covered individuals grid from the row's record state, the
 * cell's bound property, validation errors and change tracking. A deleted record short-circuits
 * everything; otherwise the binding path is cut down to a property name, and that name drives
 * three checks. It decides whether the cell counts as corrected, whether the field is disabled,
 * and whether a validation error applies. Disabled beats error, error beats normal, and the
 * corrected flag then picks the plain or corrected style.
 */
using AcaSupport;
using Telerik.Windows.Controls.GridView;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static AcaPreparer.PreparerWindow.ViewModel;

namespace AcaPreparer
{
    /// <summary>
    /// StyleSelector for each cell in Covered Individuals page grid.
    /// </summary>
    public class CoveredIndividualGridCellStyleSelector : StyleSelector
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
        /// Validation Error Cell Style.
        /// </summary>
        public Style ErrorStyle { get; set; }
        /// <summary>
        /// Validation Error Cell Style.
        /// </summary>
        public Style ErrorCorrectedStyle { get; set; }
        /// <summary>
        /// Disabled from editing by validation Cell Style.
        /// </summary>
        public Style DisabledStyle { get; set; }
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
            // The grid must pass a CoveredIndividualViewModel; any other item type makes this cast
            // throw InvalidCastException.
            CoveredIndividualViewModel entity = (CoveredIndividualViewModel)item;

            // Deleted records get DeletedStyle whether or not change tracking is on, before the
            // cell is even inspected.
            if (entity.CoveredIndividual.AcdStatus == AcdStatus.Deleted)
            {
                return this.DeletedStyle;
            }
            else
            {
                GridViewCell cell = (GridViewCell)container;

                // Only the last path segment is kept, because the property lookups below match
                // plain names: "A.B.Name" becomes "Name", while a path with no dot is used
                // unchanged.
                string property = cell.DataColumn.DataMemberBinding.Path.Path;
                int lastDotIndex = property.LastIndexOf(".");
                if (lastDotIndex > -1)
                {
                    property = property.Substring(lastDotIndex + 1);
                }

                // Stays false whenever change tracking is off, so the corrected style variants
                // only appear while tracking is enabled.
                bool isPropertyCorrectable = false;
                if (Entity.IsChangeTrackingEnabled)
                {
                    if (entity.CoveredIndividual.AcdStatus == AcdStatus.Added)
                    {
                        // A newly added record has every cell shown as corrected, without checking
                        // individual properties.
                        isPropertyCorrectable = true;
                    }
                    else if (entity.CoveredIndividual.AcdStatus == AcdStatus.Modified)
                    {
                        // SingleOrDefault throws if two tracked properties share the name; if none
                        // matches, the flag stays false.
                        var entityProperty = entity.CoveredIndividual.Properties.Where(p => p.PropertyName == property).SingleOrDefault();
                        if (entityProperty != null)
                        {
                            // Both conditions are needed: a property that changed but is not
                            // correctable is shown as not corrected.
                            isPropertyCorrectable = entityProperty.IsCorrectable && entityProperty.GetHasChanged();

                        }
                    }
                }

                // Disabled fields take precedence over errors and corrections, and there is no
                // corrected variant for them here.
                if (entity.Entity.GetIsDisabledField(property))
                {
                    return this.DisabledStyle;
                }
                else
                {
                    // Error styling is suppressed while editing, and only errors whose StepIndex
                    // is at or before the current step count; with the current step at 2, an error
                    // from step 3 is ignored but one from step 1 shows.
                    if (!cell.IsInEditMode && entity.ValidationErrors.Any(e => e.PropertyName == property && (e.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex)))
                    {
                        if (!isPropertyCorrectable)
                        {
                            return this.ErrorStyle;
                        }
                        else
                        {
                            return this.ErrorCorrectedStyle;
                        }
                    }
                    else
                    {
                        if (!isPropertyCorrectable)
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
        #endregion
    }
}
