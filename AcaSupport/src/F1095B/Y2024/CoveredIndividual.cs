/*
 * Holds one covered person's data for the 2024 form as dependency properties: name parts, SSN,
 * birth date, an employee flag, an AllTwelveMonths flag and one flag per month named January
 * through December. It derives straight from Prototypes.CoveredIndividual rather than from the
 * 2021 class, so none of its members are shared with that class, and the property names differ.
 * Each C# property forwards to GetValue or SetValue with a static DependencyProperty from
 * Entity.RegisterProperty. The constructor runs ClearData with IgnoreOnChange raised, Clone copies
 * every field plus EntityId, and VisualId returns the SSN.
 */
using System.Windows;

namespace AcaSupport.F1095B.Y2024 {
	/// <summary>
	/// An individual covered under a 2024 1095-B (Part IV).
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class CoveredIndividual:AcaSupport.Prototypes.CoveredIndividual {
		/// <summary>
		/// Keep these wrappers to the single GetValue/SetValue call, since WPF bindings write
		/// through the property system and bypass any extra code in a setter.
		/// </summary>
		public string FirstName { get { return (string)GetValue( FirstNameProperty ); } set { SetValue( FirstNameProperty, value ); } }
		public string MiddleName { get { return (string)GetValue( MiddleNameProperty ); } set { SetValue( MiddleNameProperty, value ); } }
		public string LastName { get { return (string)GetValue( LastNameProperty ); } set { SetValue( LastNameProperty, value ); } }
		public string Suffix { get { return (string)GetValue( SuffixProperty ); } set { SetValue( SuffixProperty, value ); } }
		/// <summary>
		/// No format or uniqueness check is made on the SSN here; because VisualId returns it,
		/// duplicate SSNs give duplicate ids and an empty one gives "".
		/// </summary>
		public string Ssn { get { return (string)GetValue( SsnProperty ); } set { SetValue( SsnProperty, value ); } }
		/// <summary>
		/// The birth date is stored as text and is not parsed or validated in this class.
		/// </summary>
		public string Dob { get { return (string)GetValue( DobProperty ); } set { SetValue( DobProperty, value ); } }
		public bool IsEmployee { get { return (bool)GetValue( IsEmployeeProperty ); } set { SetValue( IsEmployeeProperty, value ); } }
		/// <summary>
		/// AllTwelveMonths and the month flags are separate values. This class neither sets the
		/// months from it nor computes it from them, so keeping them consistent is up to the
		/// caller.
		/// </summary>
		public bool AllTwelveMonths { get { return (bool)GetValue( AllTwelveMonthsProperty ); } set { SetValue( AllTwelveMonthsProperty, value ); } }
		public bool January { get { return (bool)GetValue( JanuaryProperty ); } set { SetValue( JanuaryProperty, value ); } }
		public bool February { get { return (bool)GetValue( FebruaryProperty ); } set { SetValue( FebruaryProperty, value ); } }
		public bool March { get { return (bool)GetValue( MarchProperty ); } set { SetValue( MarchProperty, value ); } }
		public bool April { get { return (bool)GetValue( AprilProperty ); } set { SetValue( AprilProperty, value ); } }
		public bool May { get { return (bool)GetValue( MayProperty ); } set { SetValue( MayProperty, value ); } }
		public bool June { get { return (bool)GetValue( JuneProperty ); } set { SetValue( JuneProperty, value ); } }
		public bool July { get { return (bool)GetValue( JulyProperty ); } set { SetValue( JulyProperty, value ); } }
		public bool August { get { return (bool)GetValue( AugustProperty ); } set { SetValue( AugustProperty, value ); } }
		public bool September { get { return (bool)GetValue( SeptemberProperty ); } set { SetValue( SeptemberProperty, value ); } }
		public bool October { get { return (bool)GetValue( OctoberProperty ); } set { SetValue( OctoberProperty, value ); } }
		public bool November { get { return (bool)GetValue( NovemberProperty ); } set { SetValue( NovemberProperty, value ); } }
		public bool December { get { return (bool)GetValue( DecemberProperty ); } set { SetValue( DecemberProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public CoveredIndividual() {
			// Starts every field empty ("" for text) rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty FirstNameProperty = Entity.RegisterProperty( "FirstName", typeof( string ), typeof( CoveredIndividual ) );
		/// <summary>
		/// Static initializers run before any instance constructor, which is why the constructor's
		/// ClearData, written above these fields, finds them already registered.
		/// </summary>
		public static readonly DependencyProperty MiddleNameProperty = Entity.RegisterProperty( "MiddleName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty LastNameProperty = Entity.RegisterProperty( "LastName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SuffixProperty = Entity.RegisterProperty( "Suffix", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SsnProperty = Entity.RegisterProperty( "Ssn", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty DobProperty = Entity.RegisterProperty( "Dob", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty IsEmployeeProperty = Entity.RegisterProperty( "IsEmployee", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty AllTwelveMonthsProperty = Entity.RegisterProperty( "AllTwelveMonths", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty JanuaryProperty = Entity.RegisterProperty( "January", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty FebruaryProperty = Entity.RegisterProperty( "February", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty MarchProperty = Entity.RegisterProperty( "March", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty AprilProperty = Entity.RegisterProperty( "April", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty MayProperty = Entity.RegisterProperty( "May", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty JuneProperty = Entity.RegisterProperty( "June", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty JulyProperty = Entity.RegisterProperty( "July", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty AugustProperty = Entity.RegisterProperty( "August", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SeptemberProperty = Entity.RegisterProperty( "September", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty OctoberProperty = Entity.RegisterProperty( "October", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty NovemberProperty = Entity.RegisterProperty( "November", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty DecemberProperty = Entity.RegisterProperty( "December", typeof( bool ), typeof( CoveredIndividual ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ssn; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// Only this class or a subclass of it passes the cast. A 2021, 2022 or 2023
			// CoveredIndividual throws InvalidCastException. A null original gets through the cast
			// and fails at EntityId with NullReferenceException.
			var o = (CoveredIndividual)original;
			// EntityId comes across too, so the copy takes the original's identity rather than
			// keeping its own.
			EntityId = o.EntityId;
			// IgnoreOnChange stays as it is here, so, unlike in ClearData, these sets are
			// processed as ordinary changes.
			FirstName = o.FirstName;
			MiddleName = o.MiddleName;
			LastName = o.LastName;
			Suffix = o.Suffix;
			Ssn = o.Ssn;
			Dob = o.Dob;
			IsEmployee = o.IsEmployee;
			AllTwelveMonths = o.AllTwelveMonths;
			January = o.January;
			February = o.February;
			March = o.March;
			April = o.April;
			May = o.May;
			June = o.June;
			July = o.July;
			August = o.August;
			September = o.September;
			October = o.October;
			November = o.November;
			December = o.December;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// Raised first and lowered last, around every reset. The final line sets it to false
			// regardless of its value on entry.
			IgnoreOnChange = true;
			// Strings are reset to "" rather than null, so a new record's text getters return "".
			FirstName = "";
			MiddleName = "";
			LastName = "";
			Suffix = "";
			Ssn = "";
			Dob = "";
			IsEmployee = false;
			// All coverage flags end false, so a cleared record shows coverage in no month.
			AllTwelveMonths = false;
			January = false;
			February = false;
			March = false;
			April = false;
			May = false;
			June = false;
			July = false;
			August = false;
			September = false;
			October = false;
			November = false;
			December = false;
			IgnoreOnChange = false;
		}
	}
}
