/*
 * Derives from MyGridViewDataColumn without adding members, so it inherits IsEditable,
 * ColumnCategory and the TextBox editor.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    public class MyGridViewHasChangedColumn : MyGridViewDataColumn
    {
        public MyGridViewHasChangedColumn()
        {
        }
    }
}
