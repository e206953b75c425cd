/*
 * Holds one covered person's data for the 2021 form as dependency properties: name parts, SSN,
 * birth date, an employee flag, a whole-year flag and twelve month flags. Each C# property only
 * forwards to GetValue or SetValue with a static DependencyProperty registered through
 * Entity.RegisterProperty. The constructor calls ClearData, which resets every field while
 * IgnoreOnChange is raised. Clone copies every field plus EntityId from another instance, and
 * VisualId returns the SSN. The 2022 and 2023 CoveredIndividual classes derive from this one and
 * add nothing, so they share all of this behavior.
 */
using System.Windows;

namespace AcaSupport.F1095B.Y2021 {
	/// <summary>
	/// An individual covered under a 2021 1095-B (Part IV).
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class CoveredIndividual:AcaSupport.Prototypes.CoveredIndividual {
		/// <summary>
		/// Keep these wrappers to the single GetValue/SetValue call: WPF bindings read and write a
		/// dependency property through the property system, not through the C# wrapper, so any
		/// extra logic placed in a setter would be skipped on those writes.
		/// </summary>
		public string FirstName { get { return (string)GetValue( FirstNameProperty ); } set { SetValue( FirstNameProperty, value ); } }
		public string MiddleName { get { return (string)GetValue( MiddleNameProperty ); } set { SetValue( MiddleNameProperty, value ); } }
		public string LastName { get { return (string)GetValue( LastNameProperty ); } set { SetValue( LastNameProperty, value ); } }
		public string Suffix { get { return (string)GetValue( SuffixProperty ); } set { SetValue( SuffixProperty, value ); } }
		/// <summary>
		/// Ssn is also what VisualId returns, and no format or uniqueness check is made here. Two
		/// records with the same SSN therefore report the same id, and a cleared record reports "".
		/// </summary>
		public string Ssn { get { return (string)GetValue( SsnProperty ); } set { SetValue( SsnProperty, value ); } }
		/// <summary>
		/// The birth date is kept as free text; nothing in this class parses or checks it.
		/// </summary>
		public string Dob { get { return (string)GetValue( DobProperty ); } set { SetValue( DobProperty, value ); } }
		public bool IsEmployee { get { return (bool)GetValue( IsEmployeeProperty ); } set { SetValue( IsEmployeeProperty, value ); } }
		/// <summary>
		/// CoveredAllYear is stored apart from the twelve month flags below. No code in this class
		/// sets the month flags from it or derives it from them, so both it and some month flags
		/// can be true at once, or all can be false.
		/// </summary>
		public bool CoveredAllYear { get { return (bool)GetValue( CoveredAllYearProperty ); } set { SetValue( CoveredAllYearProperty, value ); } }
		public bool CoveredJan { get { return (bool)GetValue( CoveredJanProperty ); } set { SetValue( CoveredJanProperty, value ); } }
		public bool CoveredFeb { get { return (bool)GetValue( CoveredFebProperty ); } set { SetValue( CoveredFebProperty, value ); } }
		public bool CoveredMar { get { return (bool)GetValue( CoveredMarProperty ); } set { SetValue( CoveredMarProperty, value ); } }
		public bool CoveredApr { get { return (bool)GetValue( CoveredAprProperty ); } set { SetValue( CoveredAprProperty, value ); } }
		public bool CoveredMay { get { return (bool)GetValue( CoveredMayProperty ); } set { SetValue( CoveredMayProperty, value ); } }
		public bool CoveredJun { get { return (bool)GetValue( CoveredJunProperty ); } set { SetValue( CoveredJunProperty, value ); } }
		public bool CoveredJul { get { return (bool)GetValue( CoveredJulProperty ); } set { SetValue( CoveredJulProperty, value ); } }
		public bool CoveredAug { get { return (bool)GetValue( CoveredAugProperty ); } set { SetValue( CoveredAugProperty, value ); } }
		public bool CoveredSep { get { return (bool)GetValue( CoveredSepProperty ); } set { SetValue( CoveredSepProperty, value ); } }
		public bool CoveredOct { get { return (bool)GetValue( CoveredOctProperty ); } set { SetValue( CoveredOctProperty, value ); } }
		public bool CoveredNov { get { return (bool)GetValue( CoveredNovProperty ); } set { SetValue( CoveredNovProperty, value ); } }
		public bool CoveredDec { get { return (bool)GetValue( CoveredDecProperty ); } set { SetValue( CoveredDecProperty, value ); } }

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
		/// All these fields are static, so they are initialized before any instance constructor
		/// runs. That is why the constructor's ClearData call, though it sits above them in the
		/// file, can already use them.
		/// </summary>
		public static readonly DependencyProperty MiddleNameProperty = Entity.RegisterProperty( "MiddleName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty LastNameProperty = Entity.RegisterProperty( "LastName", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SuffixProperty = Entity.RegisterProperty( "Suffix", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty SsnProperty = Entity.RegisterProperty( "Ssn", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty DobProperty = Entity.RegisterProperty( "Dob", typeof( string ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty IsEmployeeProperty = Entity.RegisterProperty( "IsEmployee", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredAllYearProperty = Entity.RegisterProperty( "CoveredAllYear", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredJanProperty = Entity.RegisterProperty( "CoveredJan", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredFebProperty = Entity.RegisterProperty( "CoveredFeb", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredMarProperty = Entity.RegisterProperty( "CoveredMar", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredAprProperty = Entity.RegisterProperty( "CoveredApr", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredMayProperty = Entity.RegisterProperty( "CoveredMay", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredJunProperty = Entity.RegisterProperty( "CoveredJun", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredJulProperty = Entity.RegisterProperty( "CoveredJul", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredAugProperty = Entity.RegisterProperty( "CoveredAug", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredSepProperty = Entity.RegisterProperty( "CoveredSep", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredOctProperty = Entity.RegisterProperty( "CoveredOct", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredNovProperty = Entity.RegisterProperty( "CoveredNov", typeof( bool ), typeof( CoveredIndividual ) );
		public static readonly DependencyProperty CoveredDecProperty = Entity.RegisterProperty( "CoveredDec", typeof( bool ), typeof( CoveredIndividual ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ssn; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast accepts this class and its 2022 and 2023 subclasses, so records can be
			// cloned across those years. Any other Entity, including the 2024 CoveredIndividual,
			// throws InvalidCastException. A null original passes the cast and then fails on the
			// next line with NullReferenceException.
			var o = (CoveredIndividual)original;
			// EntityId is copied as well, so the copy carries the original's identity instead of
			// keeping its own.
			EntityId = o.EntityId;
			// Unlike ClearData, Clone does not raise IgnoreOnChange, so these assignments go
			// through whatever change handling applies to an ordinary set.
			FirstName = o.FirstName;
			MiddleName = o.MiddleName;
			LastName = o.LastName;
			Suffix = o.Suffix;
			Ssn = o.Ssn;
			Dob = o.Dob;
			IsEmployee = o.IsEmployee;
			CoveredAllYear = o.CoveredAllYear;
			CoveredJan = o.CoveredJan;
			CoveredFeb = o.CoveredFeb;
			CoveredMar = o.CoveredMar;
			CoveredApr = o.CoveredApr;
			CoveredMay = o.CoveredMay;
			CoveredJun = o.CoveredJun;
			CoveredJul = o.CoveredJul;
			CoveredAug = o.CoveredAug;
			CoveredSep = o.CoveredSep;
			CoveredOct = o.CoveredOct;
			CoveredNov = o.CoveredNov;
			CoveredDec = o.CoveredDec;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// Raised before the first reset and lowered after the last one. Because ClearData
			// lowers it unconditionally, a caller that had already set IgnoreOnChange to true
			// finds it false on return.
			IgnoreOnChange = true;
			// Text fields go to "" rather than null, so after construction the string getters
			// return "" until a caller assigns something else.
			FirstName = "";
			MiddleName = "";
			LastName = "";
			Suffix = "";
			Ssn = "";
			Dob = "";
			IsEmployee = false;
			// With every flag false, a cleared record reports no coverage for the whole year or
			// for any month.
			CoveredAllYear = false;
			CoveredJan = false;
			CoveredFeb = false;
			CoveredMar = false;
			CoveredApr = false;
			CoveredMay = false;
			CoveredJun = false;
			CoveredJul = false;
			CoveredAug = false;
			CoveredSep = false;
			CoveredOct = false;
			CoveredNov = false;
			CoveredDec = false;
			IgnoreOnChange = false;
		}
	}
}
