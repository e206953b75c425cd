/*
 * Shows a 1-based row number for a grid cell, counting only entities not marked Deleted. The bound
 * value is a GridViewCell, and its row's Entity is located within the owning RadGridView's items,
 * so deleted rows are skipped in the numbering.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using AcaSupport;

namespace AcaPreparer
{
    public class GridRowToRowNumberConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int retValue = 0;
            if (value == null)
            {
                return null;
            }
            try
            {
                GridViewCell cell = (GridViewCell)value;
                GridViewRowItem r = (GridViewRowItem)cell.ParentRow;

                RadGridView g = r.ParentOfType<RadGridView>();
                Entity entity = r.DataContext as Entity;
                // Deleted rows and rows without an Entity show "0", as does any failed cast caught
                // below.
                if (entity == null || entity.AcdStatus == AcdStatus.Deleted)
                {
                    return retValue.ToString();
                }
                    // Example: for items A, B (Deleted) and C, C has index 1 in the filtered list
                    // and is shown as "2".
                    var v = (from d in g.Items.OfType<Entity>() where d.AcdStatus != AcdStatus.Deleted select d).ToList();
                    retValue = v.IndexOf(entity) +1;
                
                return retValue.ToString();
            }
            catch (Exception)
            {
                return retValue.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
