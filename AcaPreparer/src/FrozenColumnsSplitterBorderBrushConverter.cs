/*
 * Picks one of two bound brushes for a frozen-columns splitter from an entity's AcdStatus and its
 * change state. The values array is positional: [0] the status, [1] the usual brush, [2] the
 * alternate brush, [3] the row's EntityViewModel.
 */
using AcaSupport;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using static AcaPreparer.PreparerWindow.ViewModel;
using AcaSupport.Prototypes;

namespace AcaPreparer
{
	/// <summary>
	/// Determines which BorderBrush value to use based on if an
	/// entity has been changed and has an AcdStatus of Superseded.
	/// </summary>
	public class FrozenColumnsSplitterBorderBrushConverter : IValueConverter, IMultiValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any null or UnsetValue entry, as when a binding has not resolved yet, yields null
			// before the unchecked casts below can throw.
			if (values == null || values.Length < 4 || _checkNull(values))
				return null;

			var acd = (AcdStatus)values[0];
			var entity = ((EntityViewModel)values[3]).Entity;
			// A null Properties collection counts as no correctable changes.
			bool hasCorrectionChanges = entity.Properties != null && entity.Properties.Any(p => p.IsCorrectable && p.GetHasChanged());
			// Only employee rows can report covered-individual changes; for any other entity view
			// model this flag stays false.
			var emp = values[3] as EmployeeViewModel;
			bool hasCoveredIndividualChanges = emp != null && emp.Employee != null && emp.Employee.HaveCoveredIndividualsChanged;
			// The alternate brush is returned only when the status is Superseded and the
			// employee's covered individuals have changed; every other case falls through to the
			// usual brush.
			if ((hasCoveredIndividualChanges || acd == AcdStatus.Corrected && hasCorrectionChanges) && acd == AcdStatus.Superseded)
				return values[2] as Brush;

			return values[1] as Brush;
		}

		private bool _checkNull(object[] values)
		{
			foreach (var item in values)
				if (item == null || item == DependencyProperty.UnsetValue)
					return true;

			return false;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
