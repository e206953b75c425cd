/*
 * Holds one state's company-level employee counts for the 2019 form as 27 string fields: the state
 * code, plus full-time and total counts that each have an all-year value and twelve monthly
 * values. Each field is a CLR property wrapped around a dependency property registered through
 * Entity.RegisterProperty, so values live in the dependency-property store rather than in ordinary
 * fields. ClearData blanks every field with IgnoreOnChange raised around the assignments, and the
 * constructor calls it. Clone copies every field and the EntityId from another instance. The state
 * code doubles as VisualId, so it identifies the record within its collection.
 */
using System.Windows;

namespace AcaSupport.F1095C.Y2019 {
	/// <summary>
	/// The company's 2019 monthly employee counts for one state that mandates its own filing.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class StateAleMemberInfo:AcaSupport.Prototypes.StateAleMemberInfo {
		/// <summary>
		/// Because VisualId returns this value, changing it changes how the record is identified in
		/// its collection. Nothing here checks the code, so any string, including "", is stored as
		/// given.
		/// </summary>
		public string StateCode { get { return (string)GetValue( StateCodeProperty ); } set { SetValue( StateCodeProperty, value ); } }
		/// <summary>
		/// All counts are kept as text, so no parsing or range check happens here: "12", "" and a
		/// non-number are all stored unchanged. Nothing in this class derives this all-year value
		/// from the twelve monthly values or checks it against them.
		/// </summary>
		public string AllYearFullTimeEmpCount { get { return (string)GetValue( AllYearFullTimeEmpCountProperty ); } set { SetValue( AllYearFullTimeEmpCountProperty, value ); } }
		/// <summary>
		/// The twelve monthly full-time counts run from January to December. Each getter casts the
		/// stored object back to string, and each setter writes through SetValue to the matching
		/// dependency property.
		/// </summary>
		public string JanFullTimeEmpCount { get { return (string)GetValue( JanFullTimeEmpCountProperty ); } set { SetValue( JanFullTimeEmpCountProperty, value ); } }
		public string FebFullTimeEmpCount { get { return (string)GetValue( FebFullTimeEmpCountProperty ); } set { SetValue( FebFullTimeEmpCountProperty, value ); } }
		public string MarFullTimeEmpCount { get { return (string)GetValue( MarFullTimeEmpCountProperty ); } set { SetValue( MarFullTimeEmpCountProperty, value ); } }
		public string AprFullTimeEmpCount { get { return (string)GetValue( AprFullTimeEmpCountProperty ); } set { SetValue( AprFullTimeEmpCountProperty, value ); } }
		public string MayFullTimeEmpCount { get { return (string)GetValue( MayFullTimeEmpCountProperty ); } set { SetValue( MayFullTimeEmpCountProperty, value ); } }
		public string JunFullTimeEmpCount { get { return (string)GetValue( JunFullTimeEmpCountProperty ); } set { SetValue( JunFullTimeEmpCountProperty, value ); } }
		public string JulFullTimeEmpCount { get { return (string)GetValue( JulFullTimeEmpCountProperty ); } set { SetValue( JulFullTimeEmpCountProperty, value ); } }
		public string AugFullTimeEmpCount { get { return (string)GetValue( AugFullTimeEmpCountProperty ); } set { SetValue( AugFullTimeEmpCountProperty, value ); } }
		public string SepFullTimeEmpCount { get { return (string)GetValue( SepFullTimeEmpCountProperty ); } set { SetValue( SepFullTimeEmpCountProperty, value ); } }
		public string OctFullTimeEmpCount { get { return (string)GetValue( OctFullTimeEmpCountProperty ); } set { SetValue( OctFullTimeEmpCountProperty, value ); } }
		public string NovFullTimeEmpCount { get { return (string)GetValue( NovFullTimeEmpCountProperty ); } set { SetValue( NovFullTimeEmpCountProperty, value ); } }
		public string DecFullTimeEmpCount { get { return (string)GetValue( DecFullTimeEmpCountProperty ); } set { SetValue( DecFullTimeEmpCountProperty, value ); } }
		/// <summary>
		/// The all-year total count is kept apart from the full-time counts above, and nothing here
		/// relates the two. For example, a total of "40" next to a full-time count of "55" is
		/// accepted without complaint.
		/// </summary>
		public string AllYearTotalEmpCount { get { return (string)GetValue( AllYearTotalEmpCountProperty ); } set { SetValue( AllYearTotalEmpCountProperty, value ); } }
		/// <summary>
		/// The twelve monthly total counts follow the same pattern as the monthly full-time ones.
		/// Each month's value is independent of the others and of the all-year total.
		/// </summary>
		public string JanTotalEmpCount { get { return (string)GetValue( JanTotalEmpCountProperty ); } set { SetValue( JanTotalEmpCountProperty, value ); } }
		public string FebTotalEmpCount { get { return (string)GetValue( FebTotalEmpCountProperty ); } set { SetValue( FebTotalEmpCountProperty, value ); } }
		public string MarTotalEmpCount { get { return (string)GetValue( MarTotalEmpCountProperty ); } set { SetValue( MarTotalEmpCountProperty, value ); } }
		public string AprTotalEmpCount { get { return (string)GetValue( AprTotalEmpCountProperty ); } set { SetValue( AprTotalEmpCountProperty, value ); } }
		public string MayTotalEmpCount { get { return (string)GetValue( MayTotalEmpCountProperty ); } set { SetValue( MayTotalEmpCountProperty, value ); } }
		public string JunTotalEmpCount { get { return (string)GetValue( JunTotalEmpCountProperty ); } set { SetValue( JunTotalEmpCountProperty, value ); } }
		public string JulTotalEmpCount { get { return (string)GetValue( JulTotalEmpCountProperty ); } set { SetValue( JulTotalEmpCountProperty, value ); } }
		public string AugTotalEmpCount { get { return (string)GetValue( AugTotalEmpCountProperty ); } set { SetValue( AugTotalEmpCountProperty, value ); } }
		public string SepTotalEmpCount { get { return (string)GetValue( SepTotalEmpCountProperty ); } set { SetValue( SepTotalEmpCountProperty, value ); } }
		public string OctTotalEmpCount { get { return (string)GetValue( OctTotalEmpCountProperty ); } set { SetValue( OctTotalEmpCountProperty, value ); } }
		public string NovTotalEmpCount { get { return (string)GetValue( NovTotalEmpCountProperty ); } set { SetValue( NovTotalEmpCountProperty, value ); } }
		public string DecTotalEmpCount { get { return (string)GetValue( DecTotalEmpCountProperty ); } set { SetValue( DecTotalEmpCountProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public StateAleMemberInfo() {
			// Starts every field empty ("" for text) rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty StateCodeProperty = Entity.RegisterProperty( "StateCode", typeof( string ), typeof( StateAleMemberInfo ) );
		/// <summary>
		/// Each registration passes the property's own name and this class as owner, so the wrapper
		/// above and its registration must agree. Adding a field means adding four things: a
		/// wrapper, a registration here, a line in Clone and a line in ClearData. Otherwise the
		/// field is silently left out of copying or clearing.
		/// </summary>
		public static readonly DependencyProperty AllYearFullTimeEmpCountProperty = Entity.RegisterProperty( "AllYearFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty JanFullTimeEmpCountProperty = Entity.RegisterProperty( "JanFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty FebFullTimeEmpCountProperty = Entity.RegisterProperty( "FebFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty MarFullTimeEmpCountProperty = Entity.RegisterProperty( "MarFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty AprFullTimeEmpCountProperty = Entity.RegisterProperty( "AprFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty MayFullTimeEmpCountProperty = Entity.RegisterProperty( "MayFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty JunFullTimeEmpCountProperty = Entity.RegisterProperty( "JunFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty JulFullTimeEmpCountProperty = Entity.RegisterProperty( "JulFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty AugFullTimeEmpCountProperty = Entity.RegisterProperty( "AugFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty SepFullTimeEmpCountProperty = Entity.RegisterProperty( "SepFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty OctFullTimeEmpCountProperty = Entity.RegisterProperty( "OctFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty NovFullTimeEmpCountProperty = Entity.RegisterProperty( "NovFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty DecFullTimeEmpCountProperty = Entity.RegisterProperty( "DecFullTimeEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		/// <summary>
		/// The total-count registrations mirror the full-time ones, one all-year value plus one per
		/// month. They are all typed as string, matching the casts in the getters.
		/// </summary>
		public static readonly DependencyProperty AllYearTotalEmpCountProperty = Entity.RegisterProperty( "AllYearTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty JanTotalEmpCountProperty = Entity.RegisterProperty( "JanTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty FebTotalEmpCountProperty = Entity.RegisterProperty( "FebTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty MarTotalEmpCountProperty = Entity.RegisterProperty( "MarTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty AprTotalEmpCountProperty = Entity.RegisterProperty( "AprTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty MayTotalEmpCountProperty = Entity.RegisterProperty( "MayTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty JunTotalEmpCountProperty = Entity.RegisterProperty( "JunTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty JulTotalEmpCountProperty = Entity.RegisterProperty( "JulTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty AugTotalEmpCountProperty = Entity.RegisterProperty( "AugTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty SepTotalEmpCountProperty = Entity.RegisterProperty( "SepTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty OctTotalEmpCountProperty = Entity.RegisterProperty( "OctTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty NovTotalEmpCountProperty = Entity.RegisterProperty( "NovTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		public static readonly DependencyProperty DecTotalEmpCountProperty = Entity.RegisterProperty( "DecTotalEmpCount", typeof( string ), typeof( StateAleMemberInfo ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return StateCode; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast throws an InvalidCastException when original is not this type or a subclass
			// of it. The later-year state classes that derive from this one can therefore be
			// cloned from one another.
			var o = (StateAleMemberInfo)original;
			// The EntityId is copied along with the data, so the copy stands for the same record
			// rather than a new one.
			EntityId = o.EntityId;
			// Copying the state code also makes the copy's VisualId equal the original's. Unlike
			// ClearData, Clone does not raise IgnoreOnChange, so each of these assignments goes
			// through normal change handling.
			StateCode = o.StateCode;
			AllYearFullTimeEmpCount = o.AllYearFullTimeEmpCount;
			JanFullTimeEmpCount = o.JanFullTimeEmpCount;
			FebFullTimeEmpCount = o.FebFullTimeEmpCount;
			MarFullTimeEmpCount = o.MarFullTimeEmpCount;
			AprFullTimeEmpCount = o.AprFullTimeEmpCount;
			MayFullTimeEmpCount = o.MayFullTimeEmpCount;
			JunFullTimeEmpCount = o.JunFullTimeEmpCount;
			JulFullTimeEmpCount = o.JulFullTimeEmpCount;
			AugFullTimeEmpCount = o.AugFullTimeEmpCount;
			SepFullTimeEmpCount = o.SepFullTimeEmpCount;
			OctFullTimeEmpCount = o.OctFullTimeEmpCount;
			NovFullTimeEmpCount = o.NovFullTimeEmpCount;
			DecFullTimeEmpCount = o.DecFullTimeEmpCount;
			// The total counts are copied in the same order as they are declared. A field added to
			// the class but not listed here keeps its old value after a Clone.
			AllYearTotalEmpCount = o.AllYearTotalEmpCount;
			JanTotalEmpCount = o.JanTotalEmpCount;
			FebTotalEmpCount = o.FebTotalEmpCount;
			MarTotalEmpCount = o.MarTotalEmpCount;
			AprTotalEmpCount = o.AprTotalEmpCount;
			MayTotalEmpCount = o.MayTotalEmpCount;
			JunTotalEmpCount = o.JunTotalEmpCount;
			JulTotalEmpCount = o.JulTotalEmpCount;
			AugTotalEmpCount = o.AugTotalEmpCount;
			SepTotalEmpCount = o.SepTotalEmpCount;
			OctTotalEmpCount = o.OctTotalEmpCount;
			NovTotalEmpCount = o.NovTotalEmpCount;
			DecTotalEmpCount = o.DecTotalEmpCount;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// The flag is raised before any assignment so that blanking all 27 fields does not run
			// change handling once per field. The summary above describes this as resetting
			// without raising changes.
			IgnoreOnChange = true;
			// After a clear, VisualId is "" until a state code is set.
			StateCode = "";
			AllYearFullTimeEmpCount = "";
			JanFullTimeEmpCount = "";
			FebFullTimeEmpCount = "";
			MarFullTimeEmpCount = "";
			AprFullTimeEmpCount = "";
			MayFullTimeEmpCount = "";
			JunFullTimeEmpCount = "";
			JulFullTimeEmpCount = "";
			AugFullTimeEmpCount = "";
			SepFullTimeEmpCount = "";
			OctFullTimeEmpCount = "";
			NovFullTimeEmpCount = "";
			DecFullTimeEmpCount = "";
			// The total counts are reset to "" just like the full-time ones, not to null or "0".
			// Code reading them therefore sees an empty string on a fresh or cleared record.
			AllYearTotalEmpCount = "";
			JanTotalEmpCount = "";
			FebTotalEmpCount = "";
			MarTotalEmpCount = "";
			AprTotalEmpCount = "";
			MayTotalEmpCount = "";
			JunTotalEmpCount = "";
			JulTotalEmpCount = "";
			AugTotalEmpCount = "";
			SepTotalEmpCount = "";
			OctTotalEmpCount = "";
			NovTotalEmpCount = "";
			DecTotalEmpCount = "";
			// The flag is lowered only after the last field is cleared, so later edits go through
			// normal change handling again. It has to stay last: lowering it earlier would let the
			// remaining resets run that handling.
			IgnoreOnChange = false;
		}
	}
}
