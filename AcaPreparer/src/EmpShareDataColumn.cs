using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    /// <summary>
    /// Used for EmployeeShareGrid columns that need to show and enter values
    /// in dollars and cents.
    /// </summary>
    public class EmpShareDataColumn : GridViewDataColumn
    {
        /// <summary>
        /// The ColumnCategory DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof(string), typeof(EmpShareDataColumn));

        /// <summary>
        /// Gets or sets the ColumnCategory
        /// </summary>
        public string ColumnCategory
        {
            get { return (string)GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        /// <summary>
        /// Overrides the method to create the element that displays cell content in edit mode.
        /// </summary>
        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            var box = new TextBox
            {
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            // The source updates on every keystroke, so the entity already holds the typed text
            // when LostFocus reads it back.
            box.SetBinding(
                TextBox.TextProperty,
                new Binding(cell.DataColumn.DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
            );
            box.LostFocus += (s, e) => {
                // Reformat on leaving the field
                dynamic entity = ((dynamic)dataItem).Entity;
                // The entity is addressed by the last segment of the binding path, so
                // "Entity.Amount" gives "Amount".
                var prop = getPathProperty(cell.DataColumn.DataMemberBinding.Path.Path);
                dynamic value = entity.Get(prop);
                // The formatted text is written to the entity, not the box, and reaches the box
                // through the binding.
                entity.Set(prop, formatDollars(value));
            };
            return box;
        }

        /// <summary>
        /// Formats a value to dollars and cents, truncated to two decimals, when leaving the cell.
        /// </summary>
        private string formatDollars(string text)
        {
            var txt = text.Trim();
            // Blank input stays blank rather than becoming zero.
            if (txt == "") return txt;
            decimal num;
            // Text that does not parse as a decimal is kept as typed, so the user can still see
            // and correct it.
            if (!decimal.TryParse(txt, out num)) return txt;
            // Keeps two decimals by truncating toward zero, never rounding: 12.349 becomes 1234.9,
            // then 1234, then 12.34; -1.239 becomes -1.23.
            num = decimal.Truncate(num * 100) * 0.01m;
            return num.ToString();
        }

        private string getPathProperty(string propertyPath)
        {
            // A path with no dots gives one segment, the whole path.
            var pathSegments = propertyPath.Split(".".ToCharArray());
            return pathSegments[pathSegments.Length - 1];
        }
    }
}
