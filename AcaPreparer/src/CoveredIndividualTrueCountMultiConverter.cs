/*
 * Adjusts a bound count downward by the number of the bound employee's covered individuals whose
 * status is Deleted or Superseded. Only the multi-value Convert does any work; the other three
 * members throw.
 */
using System;
using System.Linq;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.Prototypes;

namespace AcaPreparer
{
	public class CoveredIndividualTrueCountMultiConverter : IValueConverter, IMultiValueConverter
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
			if (values.Length < 2)
				return 0;

			var count = values[0] as int?;
			if (count == null)
				return 0;

			var emp = values[1] as Employee;
			if (emp == null)
				return count.Value;

		 	// For example, a count of 5 with two Deleted and one Superseded covered individuals
		 	// gives 5 - 3 = 2; any other status is still counted.
		 	var countIsOutOfDate = emp.CoveredIndividuals.Where(ci => ci.AcdStatus == AcdStatus.Deleted || ci.AcdStatus == AcdStatus.Superseded).Count();

			return count - countIsOutOfDate;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
