/*
 * Extends the Telerik data column with a ColumnCategory dependency property and a stretched WPF
 * TextBox editor that commits the edited text to the row only when the box loses focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    public class MyGridViewDataColumn2 : GridViewDataColumn
    {
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof (string), typeof (MyGridViewDataColumn2));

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
            // LostFocus defers the source update, so the row property keeps its old value while
            // the user is still typing.
            tbox.SetBinding(TextBox.TextProperty, new Binding(cell.DataColumn.DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });

            return tbox;
        }
    }
}
