using System;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    public static class RadGridViewUtility
    {
        /// <summary>
        /// Drops everything up to the first dot: "Employee.Name" gives "Name" and "A.B.C" gives
        /// "B.C". With no dot, IndexOf returns -1 and the whole path is kept.
        /// </summary>
        public static string GetColumnPath(this GridViewBoundColumnBase column)
        {
            string dataBindPath = column.DataMemberBinding.Path.Path;
            int index = dataBindPath.IndexOf(".");
            return dataBindPath.Substring(index + 1);
        }

        /// <summary>
        /// The same for a cell's Column, which must be a bound column.
        /// </summary>
        public static string GetColumnPath(this GridViewColumn column)
        {
            return GetColumnPath((GridViewBoundColumnBase)column);
        }
    }
}
