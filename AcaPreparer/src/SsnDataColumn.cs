using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    /// <summary>
    /// Used for employee and covered individual SSN columns to
    /// enter an SSN and show it as 123-45-6789.
    /// </summary>
    public class SsnDataColumn : GridViewDataColumn
    {
        /// <summary>
        /// The ColumnCategory DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof(string), typeof(SsnDataColumn));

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
            var path = cell.DataColumn.DataMemberBinding.Path.Path;
            box.SetBinding(TextBox.TextProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            box.LostFocus += (s, e) => {
                // Reformat on leaving the field; the entity field is the last segment of the path
                // ("Employee.Ssn" gives "Ssn"), and the box shows the result through the binding.
                dynamic entity = ((dynamic)dataItem).Entity;
                var property = path.Substring(path.LastIndexOf('.') + 1);
                entity.Set(property, FormatSsn((string)entity.Get(property) ?? ""));
            };
            return box;
        }

        /// <summary>
        /// Formats nine digits, with or without dashes, as 123-45-6789; anything else is returned
        /// as it stands.
        /// </summary>
        public static string FormatSsn(string ssn)
        {
            var digits = ssn.Trim().Replace("-", "");
            if (!Regex.IsMatch(digits, "^[0-9]{9}$")) return ssn;
            return digits.Substring(0, 3) + "-" + digits.Substring(3, 2) + "-" + digits.Substring(5);
        }
    }
}
