using System.Windows;

namespace AcaSupport.F1095C.Y2019 {
	/// <summary>
	/// The applicable large employer (ALE member) of a 2019 1094-C transmittal, with its employees.
	/// Its fields are those of 2015 (AcaSupport.F1095C.Y2015.Company) and DoStateReporting.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Company:AcaSupport.F1095C.Y2015.Company {
		public bool? DoStateReporting { get { return (bool?)GetValue( DoStateReportingProperty ); } set { SetValue( DoStateReportingProperty, value ); } }

		// Dependency properties
		public static readonly DependencyProperty DoStateReportingProperty = Entity.RegisterProperty( "DoStateReporting", typeof( bool? ), typeof( Company ) );
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			base.Clone( original );
			var o = (Company)original;
			DoStateReporting = o.DoStateReporting;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			base.ClearData();
			IgnoreOnChange = true;
			DoStateReporting = null;
			IgnoreOnChange = false;
		}
	}
}
