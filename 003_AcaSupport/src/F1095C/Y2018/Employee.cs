using System.Windows;

namespace AcaSupport.F1095C.Y2018 {
	/// <summary>
	/// An employee receiving a 2018 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// Its fields are those of 2015 (AcaSupport.F1095C.Y2015.Employee) and IsElectronicDelivery.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Employee:AcaSupport.F1095C.Y2015.Employee {
		public bool IsElectronicDelivery { get { return (bool)GetValue( IsElectronicDeliveryProperty ); } set { SetValue( IsElectronicDeliveryProperty, value ); } }

		// Dependency properties
		public static readonly DependencyProperty IsElectronicDeliveryProperty = Entity.RegisterProperty( "IsElectronicDelivery", typeof( bool ), typeof( Employee ) );
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			base.Clone( original );
			var o = (Employee)original;
			IsElectronicDelivery = o.IsElectronicDelivery;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			base.ClearData();
			IgnoreOnChange = true;
			IsElectronicDelivery = false;
			IgnoreOnChange = false;
		}
	}
}
