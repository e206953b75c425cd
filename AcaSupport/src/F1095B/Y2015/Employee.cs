/*
 * Holds one 2015 1095-B responsible-individual record, along with the Part III coverage-provider
 * fields prefixed Ocp. Every value is a WPF dependency property kept on the object through
 * GetValue and SetValue, not in backing fields. Each public CLR property is a typed wrapper around
 * a static DependencyProperty registered for this class through Entity.RegisterProperty, so the
 * two must be added, renamed or removed together. The constructor runs ClearData, which resets
 * every value while IgnoreOnChange is raised. Clone copies every value and the EntityId from
 * another instance of this class through the same setters. The 2016 and 2017 Employee classes
 * derive from this one and add nothing.
 */
using System.Windows;

namespace AcaSupport.F1095B.Y2015 {
	/// <summary>
	/// The responsible individual of a 2015 1095-B (Part I), with the coverage provider of Part III.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Employee:AcaSupport.Prototypes.Employee {
		/// <summary>
		/// Each wrapper only casts what GetValue returns; the value itself comes from SetValue,
		/// ClearData or Clone. A new property therefore needs its DependencyProperty field, a line
		/// in Clone and a line in ClearData, or it is neither copied nor reset.
		/// </summary>
		public string FirstName { get { return (string)GetValue( FirstNameProperty ); } set { SetValue( FirstNameProperty, value ); } }
		public string MiddleName { get { return (string)GetValue( MiddleNameProperty ); } set { SetValue( MiddleNameProperty, value ); } }
		public string LastName { get { return (string)GetValue( LastNameProperty ); } set { SetValue( LastNameProperty, value ); } }
		public string Suffix { get { return (string)GetValue( SuffixProperty ); } set { SetValue( SuffixProperty, value ); } }
		/// <summary>
		/// Ssn is also returned as VisualId, the record's id in its collection. A record fresh from
		/// the constructor or ClearData therefore has the id "" until Ssn is set.
		/// </summary>
		public string Ssn { get { return (string)GetValue( SsnProperty ); } set { SetValue( SsnProperty, value ); } }
		/// <summary>
		/// Dob is kept as text; nothing here parses it or checks it as a date.
		/// </summary>
		public string Dob { get { return (string)GetValue( DobProperty ); } set { SetValue( DobProperty, value ); } }
		public string Address1 { get { return (string)GetValue( Address1Property ); } set { SetValue( Address1Property, value ); } }
		public string Address2 { get { return (string)GetValue( Address2Property ); } set { SetValue( Address2Property, value ); } }
		public string City { get { return (string)GetValue( CityProperty ); } set { SetValue( CityProperty, value ); } }
		public string State { get { return (string)GetValue( StateProperty ); } set { SetValue( StateProperty, value ); } }
		public string ZipCode { get { return (string)GetValue( ZipCodeProperty ); } set { SetValue( ZipCodeProperty, value ); } }
		/// <summary>
		/// CountryCode is the one text field that ClearData sets to null rather than "", so code
		/// reading a new or cleared record has to allow for null here.
		/// </summary>
		public string CountryCode { get { return (string)GetValue( CountryCodeProperty ); } set { SetValue( CountryCodeProperty, value ); } }
		public string EmailAddress { get { return (string)GetValue( EmailAddressProperty ); } set { SetValue( EmailAddressProperty, value ); } }
		public string EmployeeId { get { return (string)GetValue( EmployeeIdProperty ); } set { SetValue( EmployeeIdProperty, value ); } }
		public string SortBy { get { return (string)GetValue( SortByProperty ); } set { SetValue( SortByProperty, value ); } }
		public string Password { get { return (string)GetValue( PasswordProperty ); } set { SetValue( PasswordProperty, value ); } }
		/// <summary>
		/// Unboxing a null value to bool would throw; the constructor's ClearData stores false
		/// before any read can reach this getter.
		/// </summary>
		public bool IsElectronicOnly { get { return (bool)GetValue( IsElectronicOnlyProperty ); } set { SetValue( IsElectronicOnlyProperty, value ); } }
		public string Province { get { return (string)GetValue( ProvinceProperty ); } set { SetValue( ProvinceProperty, value ); } }
		public string ForeignPostalCode { get { return (string)GetValue( ForeignPostalCodeProperty ); } set { SetValue( ForeignPostalCodeProperty, value ); } }
		public string PolicyOriginCode { get { return (string)GetValue( PolicyOriginCodeProperty ); } set { SetValue( PolicyOriginCodeProperty, value ); } }
		/// <summary>
		/// The properties prefixed Ocp hold the Part III coverage provider as separate fields: id,
		/// Ein, two company-name lines, a domestic address, foreign state and zip, and a contact
		/// phone with extension. The 2018 and 2020 classes replace this whole group with one
		/// CoverageProvider string.
		/// </summary>
		public string OcpId { get { return (string)GetValue( OcpIdProperty ); } set { SetValue( OcpIdProperty, value ); } }
		public string OcpEin { get { return (string)GetValue( OcpEinProperty ); } set { SetValue( OcpEinProperty, value ); } }
		public string OcpCompanyName { get { return (string)GetValue( OcpCompanyNameProperty ); } set { SetValue( OcpCompanyNameProperty, value ); } }
		public string OcpAdditionalCompanyName { get { return (string)GetValue( OcpAdditionalCompanyNameProperty ); } set { SetValue( OcpAdditionalCompanyNameProperty, value ); } }
		public string OcpAddress1 { get { return (string)GetValue( OcpAddress1Property ); } set { SetValue( OcpAddress1Property, value ); } }
		public string OcpAddress2 { get { return (string)GetValue( OcpAddress2Property ); } set { SetValue( OcpAddress2Property, value ); } }
		public string OcpCity { get { return (string)GetValue( OcpCityProperty ); } set { SetValue( OcpCityProperty, value ); } }
		public string OcpState { get { return (string)GetValue( OcpStateProperty ); } set { SetValue( OcpStateProperty, value ); } }
		public string OcpZipCode { get { return (string)GetValue( OcpZipCodeProperty ); } set { SetValue( OcpZipCodeProperty, value ); } }
		public string OcpCountryCode { get { return (string)GetValue( OcpCountryCodeProperty ); } set { SetValue( OcpCountryCodeProperty, value ); } }
		public string OcpForeignState { get { return (string)GetValue( OcpForeignStateProperty ); } set { SetValue( OcpForeignStateProperty, value ); } }
		public string OcpForeignZip { get { return (string)GetValue( OcpForeignZipProperty ); } set { SetValue( OcpForeignZipProperty, value ); } }
		public string OcpContactPhone { get { return (string)GetValue( OcpContactPhoneProperty ); } set { SetValue( OcpContactPhoneProperty, value ); } }
		public string OcpContactPhoneExt { get { return (string)GetValue( OcpContactPhoneExtProperty ); } set { SetValue( OcpContactPhoneExtProperty, value ); } }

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
		/// Like the FirstName registration above, each registration passes its wrapper's exact
		/// name, which WPF binding paths resolve against. Each also passes typeof(Employee), which
		/// here is this namespace's class. The 2015 fields are therefore registered apart from
		/// those of the 2018 and 2020 classes, while the 2016 and 2017 subclasses reuse them.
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
		/// <summary>
		/// IsElectronicOnly is the only registration typed bool, and its wrapper unboxes to bool,
		/// so anything stored under it has to be a bool.
		/// </summary>
		public static readonly DependencyProperty IsElectronicOnlyProperty = Entity.RegisterProperty( "IsElectronicOnly", typeof( bool ), typeof( Employee ) );
		public static readonly DependencyProperty ProvinceProperty = Entity.RegisterProperty( "Province", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty ForeignPostalCodeProperty = Entity.RegisterProperty( "ForeignPostalCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty PolicyOriginCodeProperty = Entity.RegisterProperty( "PolicyOriginCode", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// Static field initializers run before any instance constructor, so these registrations
		/// exist before the constructor's ClearData first sets the Ocp wrappers.
		/// </summary>
		public static readonly DependencyProperty OcpIdProperty = Entity.RegisterProperty( "OcpId", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpEinProperty = Entity.RegisterProperty( "OcpEin", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpCompanyNameProperty = Entity.RegisterProperty( "OcpCompanyName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpAdditionalCompanyNameProperty = Entity.RegisterProperty( "OcpAdditionalCompanyName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpAddress1Property = Entity.RegisterProperty( "OcpAddress1", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpAddress2Property = Entity.RegisterProperty( "OcpAddress2", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpCityProperty = Entity.RegisterProperty( "OcpCity", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpStateProperty = Entity.RegisterProperty( "OcpState", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpZipCodeProperty = Entity.RegisterProperty( "OcpZipCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpCountryCodeProperty = Entity.RegisterProperty( "OcpCountryCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpForeignStateProperty = Entity.RegisterProperty( "OcpForeignState", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpForeignZipProperty = Entity.RegisterProperty( "OcpForeignZip", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpContactPhoneProperty = Entity.RegisterProperty( "OcpContactPhone", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OcpContactPhoneExtProperty = Entity.RegisterProperty( "OcpContactPhoneExt", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ssn; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast throws InvalidCastException unless original is this class or a subclass
			// such as the 2016 or 2017 Employee. A 2018 or 2020 Employee derives from
			// Prototypes.Employee instead, so it fails here.
			var o = (Employee)original;
			// EntityId is copied along with the data, so after Clone this object carries the
			// original's identity rather than keeping its own.
			EntityId = o.EntityId;
			// Unlike ClearData, Clone does not raise IgnoreOnChange, so each assignment below goes
			// through its setter with change handling left as it is.
			FirstName = o.FirstName;
			MiddleName = o.MiddleName;
			LastName = o.LastName;
			Suffix = o.Suffix;
			// Copying Ssn also makes VisualId, which returns Ssn, equal to the original's.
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
			// Strings are immutable, so sharing the original's references leaves the two objects
			// independent: a later set on either one does not change the other.
			Password = o.Password;
			IsElectronicOnly = o.IsElectronicOnly;
			Province = o.Province;
			ForeignPostalCode = o.ForeignPostalCode;
			PolicyOriginCode = o.PolicyOriginCode;
			// The Ocp block copies every Part III field. A field left out here would keep this
			// object's previous value instead of taking the original's.
			OcpId = o.OcpId;
			OcpEin = o.OcpEin;
			OcpCompanyName = o.OcpCompanyName;
			OcpAdditionalCompanyName = o.OcpAdditionalCompanyName;
			OcpAddress1 = o.OcpAddress1;
			OcpAddress2 = o.OcpAddress2;
			OcpCity = o.OcpCity;
			OcpState = o.OcpState;
			OcpZipCode = o.OcpZipCode;
			OcpCountryCode = o.OcpCountryCode;
			OcpForeignState = o.OcpForeignState;
			OcpForeignZip = o.OcpForeignZip;
			OcpContactPhone = o.OcpContactPhone;
			OcpContactPhoneExt = o.OcpContactPhoneExt;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// The flag is raised before the first reset and lowered after the last, so every
			// assignment in between is made while IgnoreOnChange is true. An assignment placed
			// after the lowering would be handled as an ordinary change.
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
			// Reset to null rather than "", so a cleared record and one whose CountryCode was set
			// to "" hold different values.
			CountryCode = null;
			EmailAddress = "";
			EmployeeId = "";
			SortBy = "";
			Password = "";
			// The bool default is stored here so that the getter's unboxing cast always finds a
			// bool.
			IsElectronicOnly = false;
			Province = "";
			ForeignPostalCode = "";
			PolicyOriginCode = "";
			OcpId = "";
			OcpEin = "";
			OcpCompanyName = "";
			OcpAdditionalCompanyName = "";
			OcpAddress1 = "";
			OcpAddress2 = "";
			OcpCity = "";
			OcpState = "";
			OcpZipCode = "";
			OcpCountryCode = "";
			OcpForeignState = "";
			OcpForeignZip = "";
			OcpContactPhone = "";
			OcpContactPhoneExt = "";
			// Lowered last, so change handling resumes for later sets; the constructor's call
			// leaves every new object in this state.
			IgnoreOnChange = false;
		}
	}
}
