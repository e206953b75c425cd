/*
 * Extends the Telerik combo-box grid column with a ColumnCategory dependency property and replaces
 * its editor with a plain WPF ComboBox that writes the selection back to the row as soon as it
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    public class MyGridViewComboBoxColumn : GridViewComboBoxColumn
    {
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof (string), typeof (MyGridViewComboBoxColumn));

        public string ColumnCategory
        {
            get { return (string) GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            var cb = new ComboBox
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                ItemsSource = ItemsSource
            };
            // Rebuilds a binding from the column's DataMemberBinding path alone, so its converter
            // and other settings do not apply to the editor.
            cb.SetBinding(Selector.SelectedItemProperty, new Binding(cell.DataColumn.DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            return cb;
        }
    }
}
