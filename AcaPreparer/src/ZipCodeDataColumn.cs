using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    /// <summary>
    /// Used for employee and covered person addresses to
    /// display and enter ZIP+4 postal codes when present.
    /// </summary>
    public class ZipCodeDataColumn : GridViewDataColumn
    {
        /// <summary>
        /// The ColumnCategory DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof(string), typeof(ZipCodeDataColumn));

        /// <summary>
        /// Gets or sets the ColumnCategory
        /// </summary>
        public string ColumnCategory
        {
            get { return (string)GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PropertyName
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register("PropertyName", typeof(string), typeof(ZipCodeDataColumn),
            new PropertyMetadata("ZipCode"));
        /// <summary>
        /// Names the entity member that the edit box reads and rewrites when it loses focus.
        /// </summary>
        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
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
            box.SetBinding(
                TextBox.TextProperty,
                new Binding(cell.DataColumn.DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
            );
            box.LostFocus += (s, e) => {
                dynamic entity = ((dynamic)dataItem).Entity;
                // The entity member is named by PropertyName ("ZipCode" by default), not by the
                // column's binding path.
                dynamic value = entity.Get(PropertyName);
                // A null entity value falls back to the box text, so FormatZipCode never receives
                // null.
                if (value == null) value = (s as TextBox)?.Text ?? "";
                entity.Set(PropertyName, FormatZipCode(value));
            };
            return box;
        }

        /// <summary>
        /// Formats a numeric postal code of 5 to 9 digits as 12345-6789.
        /// </summary>
        public static string FormatZipCode(string zipCode)
        {
            // Dashes are removed first, so "12345-6789" and "123456789" give the same result.
            var zip = zipCode.Trim().Replace("-", "");
            // Anything other than 5 to 9 digits is returned exactly as passed in, untrimmed and
            // with its dashes.
            if (!Regex.IsMatch(zip, @"^[0-9]{5,9}$")) return zipCode;
            if (zip.Length == 5) return zip;
            // The digits after the first five follow the dash whatever their count, so "1234567"
            // becomes "12345-67".
            return zip.Substring(0, 5) + "-" + zip.Substring(5);
        }
    }
}
