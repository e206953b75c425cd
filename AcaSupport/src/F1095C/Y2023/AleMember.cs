using System.Windows;

namespace AcaSupport.F1095C.Y2023 {
	/// <summary>
	/// An AleMember entity.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class AleMember:AcaSupport.Prototypes.AleMember {
		/// <summary>Gets or sets CompanyName</summary>
		public string CompanyName { get { return (string)GetValue( CompanyNameProperty ); } set { SetValue( CompanyNameProperty, value ); } }
		/// <summary>Gets or sets Ein</summary>
		public string Ein { get { return (string)GetValue( EinProperty ); } set { SetValue( EinProperty, value ); } }
		/// <summary>Gets or sets EmpCount</summary>
		public string EmpCount { get { return (string)GetValue( EmpCountProperty ); } set { SetValue( EmpCountProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public AleMember() {
			// Starts every field as an empty string rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty CompanyNameProperty = Entity.RegisterProperty( "CompanyName", typeof( string ), typeof( AleMember ) );
		/// <summary>
		/// Ein also serves as VisualId, so it identifies this member within its collection.
		/// </summary>
		public static readonly DependencyProperty EinProperty = Entity.RegisterProperty( "Ein", typeof( string ), typeof( AleMember ) );
		public static readonly DependencyProperty EmpCountProperty = Entity.RegisterProperty( "EmpCount", typeof( string ), typeof( AleMember ) );
		/// <summary>
		/// Return this member's unique id in a collection.
		/// </summary>
		public override string VisualId { get { return Ein; } }
		/// <summary>
		/// Copies the data of the original into this object.
		/// </summary>
		/// <param name="original"></param>
		public override void Clone( Entity original ) {
			// Throws an invalid cast exception if original is not this AleMember type. EntityId is
			// copied along with the data, so the copy shares the original's identity.
			var o = (AleMember)original;
			EntityId = o.EntityId;
			CompanyName = o.CompanyName;
			Ein = o.Ein;
			EmpCount = o.EmpCount;
		}
		/// <summary>
		/// Resets all configurable values to their default values.
		/// </summary>
		/// <remarks>Doesn't wipe the CompoundArrayId, the ArrayId or the EntityId.</remarks>
		public override void ClearData() {
			// Change handling is suppressed while the fields are reset, so the defaults do not
			// trigger change notifications. If an assignment throws, the flag stays set.
			IgnoreOnChange = true;
			CompanyName = "";
			Ein = "";
			EmpCount = "";
			IgnoreOnChange = false;
		}
	}
}
