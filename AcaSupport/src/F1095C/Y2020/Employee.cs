using System.Windows;

namespace AcaSupport.F1095C.Y2020 {
	/// <summary>
	/// An employee receiving a 2020 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// Its fields are those of 2019 (AcaSupport.F1095C.Y2019.Employee) and JanOneAge.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Employee:AcaSupport.F1095C.Y2019.Employee {
		public string JanOneAge { get { return (string)GetValue( JanOneAgeProperty ); } set { SetValue( JanOneAgeProperty, value ); } }

		// Dependency properties
		public static readonly DependencyProperty JanOneAgeProperty = Entity.RegisterProperty( "JanOneAge", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			base.Clone( original );
			var o = (Employee)original;
			JanOneAge = o.JanOneAge;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			base.ClearData();
			IgnoreOnChange = true;
			JanOneAge = "";
			IgnoreOnChange = false;
		}
	}
}
