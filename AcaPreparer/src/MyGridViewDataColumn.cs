/*
 * Extends the Telerik data column with IsEditable and ColumnCategory dependency properties and
 * supplies a stretched WPF TextBox as its cell editor, pushing each keystroke to the bound row
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    public class MyGridViewDataColumn : GridViewDataColumn
    {
        /// <summary>
        /// IsEditable defaults to false because it is registered without metadata.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof (bool), typeof (MyGridViewDataColumn));

        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof (string), typeof (MyGridViewDataColumn));

        public bool IsEditable
        {
            get { return (bool) GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public string ColumnCategory
        {
            get { return (string) GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            var tbox = new TextBox
            {
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            // PropertyChanged updates the source on every keystroke, unlike MyGridViewDataColumn2,
            // which waits for focus loss; only the binding path is reused, so a converter on
            // DataMemberBinding does not apply.
            tbox.SetBinding(TextBox.TextProperty, new Binding(cell.DataColumn.DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
           
            return tbox;
        }
    }
}
