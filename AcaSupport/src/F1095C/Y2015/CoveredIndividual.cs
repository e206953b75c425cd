/*
 * Holds one covered person's row for a 2015 form: name parts, SSN and date of birth as text, an
 * employee flag, and thirteen coverage flags (all year plus one per month). Each property reads
 * and writes through GetValue and SetValue against a static DependencyProperty created by
 * Entity.RegisterProperty, so the values live in the dependency-property store, not in ordinary
 * fields. The constructor runs ClearData to give every property a defined value, Clone overwrites
 * every property plus EntityId from another instance, and VisualId exposes the SSN as the record's
 * key.
 */
using System.Windows;

namespace AcaSupport.F1095C.Y2015 {
	/// <summary>
	/// An individual covered under an employee's self-insured coverage (2015 1095-C Part III).
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class CoveredIndividual:AcaSupport.Prototypes.CoveredIndividual {
		/// <summary>
		/// Each accessor casts the stored object back to its declared type; text properties hold ""
		/// after ClearData and are null only if a caller assigns null.
		/// </summary>
		public string FirstName { get { return (string)GetValue( FirstNameProperty ); } set { SetValue( FirstNameProperty, value ); } }
		public string MiddleName { get { return (string)GetValue( MiddleNameProperty ); } set { SetValue( MiddleNameProperty, value ); } }
		public string LastName { get { return (string)GetValue( LastNameProperty ); } set { SetValue( LastNameProperty, value ); } }
		public string Suffix { get { return (string)GetValue( SuffixProperty ); } set { SetValue( SuffixProperty, value ); } }
		public string Ssn { get { return (string)GetValue( SsnProperty ); } set { SetValue( SsnProperty, value ); } }
		public string Dob { get { return (string)GetValue( DobProperty ); } set { SetValue( DobProperty, value ); } }
		/// <summary>
		/// The bool getters unbox the stored value, so they rely on a bool having been stored; the
		/// constructor's ClearData call sets each one to false before any read.
		/// </summary>
		public bool IsEmployee { get { return (bool)GetValue( IsEmployeeProperty ); } set { SetValue( IsEmployeeProperty, value ); } }
		/// <summary>
		/// AllYearCovered is its own flag beside the twelve month flags; nothing here derives it
		/// from them or sets them from it, so it can be true while every month flag is false.
		/// </summary>
		public bool AllYearCovered { get { return (bool)GetValue( AllYearCoveredProperty ); } set { SetValue( AllYearCoveredProperty, value ); } }
		public bool JanCovered { get { return (bool)GetValue( JanCoveredProperty ); } set { SetValue( JanCoveredProperty, value ); } }
		public bool FebCovered { get { return (bool)GetValue( FebCoveredProperty ); } set { SetValue( FebCoveredProperty, value ); } }
		public bool MarCovered { get { return (bool)GetValue( MarCoveredProperty ); } set { SetValue( MarCoveredProperty, value ); } }
		public bool AprCovered { get { return (bool)GetValue( AprCoveredProperty ); } set { SetValue( AprCoveredProperty, value ); } }
		public bool MayCovered { get { return (bool)GetValue( MayCoveredProperty ); } set { SetValue( MayCoveredProperty, value ); } }
		public bool JunCovered { get { return (bool)GetValue( JunCoveredProperty ); } set { SetValue( JunCoveredProperty, value ); } }
		public bool JulCovered { get { return (bool)GetValue( JulCoveredProperty ); } set { SetValue( JulCoveredProperty, value ); } }
		public bool AugCovered { get { return (bool)GetValue( AugCoveredProperty ); } set { SetValue( AugCoveredProperty, value ); } }
		public bool SepCovered { get { return (bool)GetValue( SepCoveredProperty ); } set { SetValue( SepCoveredProperty, value ); } }
		public bool OctCovered { get { return (bool)GetValue( OctCoveredProperty ); } set { SetValue( OctCoveredProperty, value ); } }
		public bool NovCovered { get { return (bool)GetValue( NovCoveredProperty ); } set { SetValue( NovCoveredProperty, value ); } }
		public bool DecCovered { get { return (bool)GetValue( DecCoveredProperty ); } set { SetValue( DecCoveredProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public CoveredIndividual() {
			// Starts every field empty ("" for text) rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty FirstNameProperty = Entity.RegisterProperty( "FirstName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty MiddleNameProperty = Entity.RegisterProperty( "MiddleName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty LastNameProperty = Entity.RegisterProperty( "LastName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SuffixProperty = Entity.RegisterProperty( "Suffix", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SsnProperty = Entity.RegisterProperty( "Ssn", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty DobProperty = Entity.RegisterProperty( "Dob", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty IsEmployeeProperty = Entity.RegisterProperty( "IsEmployee", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty AllYearCoveredProperty = Entity.RegisterProperty( "AllYearCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty JanCoveredProperty = Entity.RegisterProperty( "JanCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty FebCoveredProperty = Entity.RegisterProperty( "FebCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty MarCoveredProperty = Entity.RegisterProperty( "MarCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty AprCoveredProperty = Entity.RegisterProperty( "AprCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty MayCoveredProperty = Entity.RegisterProperty( "MayCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty JunCoveredProperty = Entity.RegisterProperty( "JunCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty JulCoveredProperty = Entity.RegisterProperty( "JulCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty AugCoveredProperty = Entity.RegisterProperty( "AugCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SepCoveredProperty = Entity.RegisterProperty( "SepCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty OctCoveredProperty = Entity.RegisterProperty( "OctCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty NovCoveredProperty = Entity.RegisterProperty( "NovCovered", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty DecCoveredProperty = Entity.RegisterProperty( "DecCovered", typeof( bool ), typeof( CoveredIndividual ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ssn; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast throws InvalidCastException for any other Entity type, and a null original
			// fails with NullReferenceException at the EntityId read, so callers must pass a
			// CoveredIndividual.
			var o = (CoveredIndividual)original;
			// EntityId comes across with the data, so this object then carries the original's
			// EntityId, and VisualId follows too because Ssn is copied below.
			EntityId = o.EntityId;
			// All twenty properties that ClearData resets are assigned here, and IgnoreOnChange is
			// not touched, so each assignment goes through SetValue under whatever change handling
			// is in effect. A new property must be added both here and in ClearData.
			FirstName = o.FirstName;
			MiddleName = o.MiddleName;
			LastName = o.LastName;
			Suffix = o.Suffix;
			Ssn = o.Ssn;
			Dob = o.Dob;
			IsEmployee = o.IsEmployee;
			AllYearCovered = o.AllYearCovered;
			JanCovered = o.JanCovered;
			FebCovered = o.FebCovered;
			MarCovered = o.MarCovered;
			AprCovered = o.AprCovered;
			MayCovered = o.MayCovered;
			JunCovered = o.JunCovered;
			JulCovered = o.JulCovered;
			AugCovered = o.AugCovered;
			SepCovered = o.SepCovered;
			OctCovered = o.OctCovered;
			NovCovered = o.NovCovered;
			DecCovered = o.DecCovered;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// IgnoreOnChange is raised before the first reset and lowered after the last, so all
			// twenty resets run with it true; it ends false even if it was true on entry.
			IgnoreOnChange = true;
			FirstName = "";
			MiddleName = "";
			LastName = "";
			Suffix = "";
			Ssn = "";
			Dob = "";
			IsEmployee = false;
			AllYearCovered = false;
			JanCovered = false;
			FebCovered = false;
			MarCovered = false;
			AprCovered = false;
			MayCovered = false;
			JunCovered = false;
			JulCovered = false;
			AugCovered = false;
			SepCovered = false;
			OctCovered = false;
			NovCovered = false;
			DecCovered = false;
			IgnoreOnChange = false;
		}
	}
}
