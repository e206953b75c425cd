using AcaSupport;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static AcaPreparer.PreparerWindow.ViewModel;

namespace AcaPreparer
{
	/// <summary>
	/// Picks the row-number cell style: Deleted first, then corrected, else normal.
	/// </summary>
	public class GridRowNumberCellStyleSelector : StyleSelector
	{
		public override Style SelectStyle(object item, DependencyObject container)
		{
			//to test if an item has been corrected, see if there are any
			//editable entity properties that have been changed
			bool isCorrected = false;
			// item must be an EntityViewModel; any other item throws here, outside the try block.
			var acd = ((EntityViewModel)item).Entity.AcdStatus;

			if (acd == AcdStatus.Deleted)
				return DeletedStyle;

			var emp = item as EmployeeViewModel;
			bool hasCoveredIndividualChanges = emp != null && emp.Employee != null && emp.Employee.HaveCoveredIndividualsChanged;

			if (acd == AcdStatus.Corrected || hasCoveredIndividualChanges)
			{
				try
				{
					// Inside this branch the first two terms already hold, so the Properties scan
					// never runs and isCorrected is always true here.
					isCorrected = acd == AcdStatus.Corrected || hasCoveredIndividualChanges || ((EntityViewModel)item).Entity.Properties.Any(p => p.IsCorrectable && p.GetHasChanged());
				}
				catch
				{
					//safety net, don't know what will crash here.
				}
			}

			if (!isCorrected)
				return NormalStyle;

			return NormalCorrectedStyle;
		}

		public Style NormalStyle { get; set; }
		public Style NormalCorrectedStyle { get; set; }
		public Style DeletedStyle { get; set; }
	}
}
