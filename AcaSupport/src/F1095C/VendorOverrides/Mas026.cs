using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AcaSupport.F1095C.VendorOverrides.Mas026 {
	/// <summary>
	/// This vendor writes an EMP line for every employee on its payroll, also for those with no
	/// coverage to report. Such an EMP (one followed by no ECV or ECI line) is dropped.
	/// </summary>
	public static class RemoveEMPsWithNoECVsOrECIs {
		public static void Run( List<List<string>> lineFields ) {
			for ( int i = lineFields.Count - 1; i >= 0; i-- ) {
				if ( lineFields[ i ][ 0 ] != "EMP" )
					continue;
				var next = i + 1 < lineFields.Count ? lineFields[ i + 1 ][ 0 ] : null;
				if ( next != "ECV" && next != "ECI" )
					lineFields.RemoveAt( i );
			}
		}
	}

	/// <summary>
	/// Clears the employees' plan start months (AufImporter does so for this vendor's files of
	/// 2015 and 2016, when the form's plan start month was optional).
	/// </summary>
	public static class RemovePlanStartMonths {
		public static void Run( ObservableCollection<Prototypes.Employee> employees ) {
			foreach ( var employee in employees )
				if ( employee.Has( "PlanStartMonth" ) )
					employee.Set( "PlanStartMonth", "" );
		}
	}
}
