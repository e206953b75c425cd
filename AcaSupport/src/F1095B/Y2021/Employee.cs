/*
 * Holds one person's data for the 2021 form as dependency properties. These are name parts, SSN,
 * birth date, a postal address with state, foreign province and country code, an email address, an
 * employee id, a sort key, a password, an electronic-only flag, a policy origin code and a
 * coverage provider id. Each C# property forwards to GetValue or SetValue with a static
 * DependencyProperty from Entity.RegisterProperty. The constructor calls ClearData to reset every
 * field while IgnoreOnChange is raised, and Clone copies all fields plus EntityId from another
 * instance. VisualId is the SSN, and the 2022 and 2023 Employee classes derive from this one
 * without changes.
 */
using System.Windows;

namespace AcaSupport.F1095B.Y2021 {
	/// <summary>
	/// The responsible individual of a 2021 1095-B (Part I), with the coverage provider of Part III.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Employee:AcaSupport.Prototypes.Employee {
		/// <summary>
		/// Keep each wrapper to its GetValue/SetValue call: WPF bindings set dependency properties
		/// through the property system directly, so logic added inside a setter would not run for
		/// bound edits.
		/// </summary>
		public string FirstName { get { return (string)GetValue( FirstNameProperty ); } set { SetValue( FirstNameProperty, value ); } }
		public string MiddleName { get { return (string)GetValue( MiddleNameProperty ); } set { SetValue( MiddleNameProperty, value ); } }
		public string LastName { get { return (string)GetValue( LastNameProperty ); } set { SetValue( LastNameProperty, value ); } }
		public string Suffix { get { return (string)GetValue( SuffixProperty ); } set { SetValue( SuffixProperty, value ); } }
		/// <summary>
		/// VisualId returns this value unchecked, so two employees with the same SSN share an id,
		/// and a freshly constructed employee's id is "".
		/// </summary>
		public string Ssn { get { return (string)GetValue( SsnProperty ); } set { SetValue( SsnProperty, value ); } }
		public string Dob { get { return (string)GetValue( DobProperty ); } set { SetValue( DobProperty, value ); } }
		/// <summary>
		/// The address fields down to ZipCode are plain text; nothing in this class checks a state
		/// code or ZIP format.
		/// </summary>
		public string Address1 { get { return (string)GetValue( Address1Property ); } set { SetValue( Address1Property, value ); } }
		public string Address2 { get { return (string)GetValue( Address2Property ); } set { SetValue( Address2Property, value ); } }
		public string City { get { return (string)GetValue( CityProperty ); } set { SetValue( CityProperty, value ); } }
		public string State { get { return (string)GetValue( StateProperty ); } set { SetValue( StateProperty, value ); } }
		public string ZipCode { get { return (string)GetValue( ZipCodeProperty ); } set { SetValue( ZipCodeProperty, value ); } }
		public string CountryCode { get { return (string)GetValue( CountryCodeProperty ); } set { SetValue( CountryCodeProperty, value ); } }
		public string EmailAddress { get { return (string)GetValue( EmailAddressProperty ); } set { SetValue( EmailAddressProperty, value ); } }
		public string EmployeeId { get { return (string)GetValue( EmployeeIdProperty ); } set { SetValue( EmployeeIdProperty, value ); } }
		/// <summary>
		/// Nothing in this class fills SortBy from the name or other fields; it is copied and reset
		/// like any other text field.
		/// </summary>
		public string SortBy { get { return (string)GetValue( SortByProperty ); } set { SetValue( SortByProperty, value ); } }
		public string Password { get { return (string)GetValue( PasswordProperty ); } set { SetValue( PasswordProperty, value ); } }
		/// <summary>
		/// Stored as a bool, so the getter's cast needs a bool value; ClearData and the constructor
		/// leave it false.
		/// </summary>
		public bool IsElectronicOnly { get { return (bool)GetValue( IsElectronicOnlyProperty ); } set { SetValue( IsElectronicOnlyProperty, value ); } }
		public string ForeignProvince { get { return (string)GetValue( ForeignProvinceProperty ); } set { SetValue( ForeignProvinceProperty, value ); } }
		public string PolicyOriginCode { get { return (string)GetValue( PolicyOriginCodeProperty ); } set { SetValue( PolicyOriginCodeProperty, value ); } }
		public string CoverageProviderId { get { return (string)GetValue( CoverageProviderIdProperty ); } set { SetValue( CoverageProviderIdProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public Employee() {
			// Starts every field empty ("" for text) rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty FirstNameProperty = Entity.RegisterProperty( "FirstName", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// These static fields are initialized before any Employee instance is built, so the
		/// ClearData call in the constructor can already use every one of them.
		/// </summary>
		public static readonly DependencyProperty MiddleNameProperty = Entity.RegisterProperty( "MiddleName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty LastNameProperty = Entity.RegisterProperty( "LastName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SuffixProperty = Entity.RegisterProperty( "Suffix", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SsnProperty = Entity.RegisterProperty( "Ssn", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty DobProperty = Entity.RegisterProperty( "Dob", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty Address1Property = Entity.RegisterProperty( "Address1", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty Address2Property = Entity.RegisterProperty( "Address2", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty CityProperty = Entity.RegisterProperty( "City", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty StateProperty = Entity.RegisterProperty( "State", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty ZipCodeProperty = Entity.RegisterProperty( "ZipCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty CountryCodeProperty = Entity.RegisterProperty( "CountryCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty EmailAddressProperty = Entity.RegisterProperty( "EmailAddress", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty EmployeeIdProperty = Entity.RegisterProperty( "EmployeeId", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SortByProperty = Entity.RegisterProperty( "SortBy", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty PasswordProperty = Entity.RegisterProperty( "Password", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty IsElectronicOnlyProperty = Entity.RegisterProperty( "IsElectronicOnly", typeof( bool ), typeof( Employee ) );
		public static readonly DependencyProperty ForeignProvinceProperty = Entity.RegisterProperty( "ForeignProvince", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty PolicyOriginCodeProperty = Entity.RegisterProperty( "PolicyOriginCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty CoverageProviderIdProperty = Entity.RegisterProperty( "CoverageProviderId", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ssn; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast accepts this class and the 2022 and 2023 Employee subclasses. The 2024
			// Employee derives from a different base, so passing one, or any other Entity, throws
			// InvalidCastException. A null original fails on the next line with
			// NullReferenceException.
			var o = (Employee)original;
			// The copy takes the original's EntityId rather than keeping its own, so afterwards
			// both objects carry the same id.
			EntityId = o.EntityId;
			// IgnoreOnChange is not raised here, unlike in ClearData, so each of these sets is
			// handled as an ordinary change.
			FirstName = o.FirstName;
			MiddleName = o.MiddleName;
			LastName = o.LastName;
			Suffix = o.Suffix;
			Ssn = o.Ssn;
			Dob = o.Dob;
			Address1 = o.Address1;
			Address2 = o.Address2;
			City = o.City;
			State = o.State;
			ZipCode = o.ZipCode;
			CountryCode = o.CountryCode;
			EmailAddress = o.EmailAddress;
			EmployeeId = o.EmployeeId;
			SortBy = o.SortBy;
			Password = o.Password;
			IsElectronicOnly = o.IsElectronicOnly;
			ForeignProvince = o.ForeignProvince;
			PolicyOriginCode = o.PolicyOriginCode;
			CoverageProviderId = o.CoverageProviderId;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// Brackets all the resets. ClearData sets the flag back to false at the end whatever
			// it was before the call, so an outer caller's own true setting does not survive the
			// call.
			IgnoreOnChange = true;
			FirstName = "";
			MiddleName = "";
			LastName = "";
			Suffix = "";
			Ssn = "";
			Dob = "";
			Address1 = "";
			Address2 = "";
			City = "";
			State = "";
			ZipCode = "";
			// CountryCode is the one text field reset to null instead of "". A fresh or cleared
			// Employee returns null here while every other string getter returns "", so code
			// reading it must allow for both.
			CountryCode = null;
			EmailAddress = "";
			EmployeeId = "";
			SortBy = "";
			Password = "";
			// The flag starts false, so a new or cleared employee is not marked electronic-only
			// until a caller sets it.
			IsElectronicOnly = false;
			ForeignProvince = "";
			PolicyOriginCode = "";
			CoverageProviderId = "";
			IgnoreOnChange = false;
		}
	}
}
