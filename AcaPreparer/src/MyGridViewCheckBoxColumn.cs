/*
 * Extends the Telerik checkbox grid column with a ColumnCategory string dependency property and a
 * minimum width of 29.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    public class MyGridViewCheckBoxColumn : GridViewCheckBoxColumn
    {
        /// <summary>
        /// Registered without metadata, so ColumnCategory is null until set.
        /// </summary>
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof (string), typeof (MyGridViewCheckBoxColumn));

        public string ColumnCategory
        {
            get { return (string) GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        public MyGridViewCheckBoxColumn()
        {
            MinWidth = 29;
        }
    }
}
