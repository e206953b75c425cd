/*
 * Holds one employee's 2015 form data: name, SSN, domestic and foreign address parts, contact
 * details, an electronic-only flag, a self-insured flag, the plan start month, and three code
 * groups (offer, employee share, safe harbor). Each of those groups has an all-year cell plus one
 * cell per month, and the same month prefix names the matching cell in every group. All values are
 * dependency properties registered through Entity.RegisterProperty and read back with GetValue
 * casts. The constructor runs ClearData so each property starts at a defined value; Clone copies
 * every property and EntityId from another Employee; VisualId keys the record by SSN.
 */
using System.Windows;

namespace AcaSupport.F1095C.Y2015 {
	/// <summary>
	/// An employee receiving a 2015 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Employee:AcaSupport.Prototypes.Employee {
		/// <summary>
		/// The string getters cast without a null check, so a property holding null returns null;
		/// right after ClearData that is only CountryCode.
		/// </summary>
		public string FirstName { get { return (string)GetValue( FirstNameProperty ); } set { SetValue( FirstNameProperty, value ); } }
		public string MiddleName { get { return (string)GetValue( MiddleNameProperty ); } set { SetValue( MiddleNameProperty, value ); } }
		public string LastName { get { return (string)GetValue( LastNameProperty ); } set { SetValue( LastNameProperty, value ); } }
		public string Suffix { get { return (string)GetValue( SuffixProperty ); } set { SetValue( SuffixProperty, value ); } }
		public string Ssn { get { return (string)GetValue( SsnProperty ); } set { SetValue( SsnProperty, value ); } }
		/// <summary>
		/// The domestic address parts (StreetAddress, City, State, ZipCode) and the foreign ones
		/// (Province, ForeignPostalCode, CountryCode) are independent properties; nothing here
		/// requires that only one set be filled.
		/// </summary>
		public string StreetAddress { get { return (string)GetValue( StreetAddressProperty ); } set { SetValue( StreetAddressProperty, value ); } }
		public string City { get { return (string)GetValue( CityProperty ); } set { SetValue( CityProperty, value ); } }
		public string State { get { return (string)GetValue( StateProperty ); } set { SetValue( StateProperty, value ); } }
		public string ZipCode { get { return (string)GetValue( ZipCodeProperty ); } set { SetValue( ZipCodeProperty, value ); } }
		public string CountryCode { get { return (string)GetValue( CountryCodeProperty ); } set { SetValue( CountryCodeProperty, value ); } }
		/// <summary>
		/// EmailAddress, PhoneNumber and the other contact fields are stored exactly as given;
		/// these accessors make no format check.
		/// </summary>
		public string EmailAddress { get { return (string)GetValue( EmailAddressProperty ); } set { SetValue( EmailAddressProperty, value ); } }
		/// <summary>
		/// EmployeeId and SortBy are plain text kept beside the SSN; VisualId uses Ssn, not
		/// EmployeeId, as the record key.
		/// </summary>
		public string EmployeeId { get { return (string)GetValue( EmployeeIdProperty ); } set { SetValue( EmployeeIdProperty, value ); } }
		public string SortBy { get { return (string)GetValue( SortByProperty ); } set { SetValue( SortByProperty, value ); } }
		public string Password { get { return (string)GetValue( PasswordProperty ); } set { SetValue( PasswordProperty, value ); } }
		/// <summary>
		/// This getter and the one for IsEmployerSponsoredSelfInsured unbox the stored value, so
		/// they depend on the constructor's ClearData having stored false before the first read.
		/// </summary>
		public bool IsElectronicOnly { get { return (bool)GetValue( IsElectronicOnlyProperty ); } set { SetValue( IsElectronicOnlyProperty, value ); } }
		public string Province { get { return (string)GetValue( ProvinceProperty ); } set { SetValue( ProvinceProperty, value ); } }
		public string ForeignPostalCode { get { return (string)GetValue( ForeignPostalCodeProperty ); } set { SetValue( ForeignPostalCodeProperty, value ); } }
		public string PhoneNumber { get { return (string)GetValue( PhoneNumberProperty ); } set { SetValue( PhoneNumberProperty, value ); } }
		/// <summary>
		/// IsEmployerSponsoredSelfInsured is only a stored flag; nothing in this class reads it or
		/// ties covered individuals to it.
		/// </summary>
		public bool IsEmployerSponsoredSelfInsured { get { return (bool)GetValue( IsEmployerSponsoredSelfInsuredProperty ); } set { SetValue( IsEmployerSponsoredSelfInsuredProperty, value ); } }
		/// <summary>
		/// PlanStartMonth is text, not a number, so any month parsing or range check happens
		/// outside this class; it starts as "".
		/// </summary>
		public string PlanStartMonth { get { return (string)GetValue( PlanStartMonthProperty ); } set { SetValue( PlanStartMonthProperty, value ); } }
		/// <summary>
		/// Each code group is an all-year cell followed by twelve month cells in calendar order.
		/// The all-year value is stored separately: nothing here fills the months from it or checks
		/// them against it. Example: AllYearOffer can hold a code while JanOffer through DecOffer
		/// stay "", and the class keeps both as set.
		/// </summary>
		public string AllYearOffer { get { return (string)GetValue( AllYearOfferProperty ); } set { SetValue( AllYearOfferProperty, value ); } }
		/// <summary>
		/// There is no month indexer, so code that works month by month has to name each of the
		/// twelve properties in turn.
		/// </summary>
		public string JanOffer { get { return (string)GetValue( JanOfferProperty ); } set { SetValue( JanOfferProperty, value ); } }
		public string FebOffer { get { return (string)GetValue( FebOfferProperty ); } set { SetValue( FebOfferProperty, value ); } }
		public string MarOffer { get { return (string)GetValue( MarOfferProperty ); } set { SetValue( MarOfferProperty, value ); } }
		public string AprOffer { get { return (string)GetValue( AprOfferProperty ); } set { SetValue( AprOfferProperty, value ); } }
		public string MayOffer { get { return (string)GetValue( MayOfferProperty ); } set { SetValue( MayOfferProperty, value ); } }
		public string JunOffer { get { return (string)GetValue( JunOfferProperty ); } set { SetValue( JunOfferProperty, value ); } }
		public string JulOffer { get { return (string)GetValue( JulOfferProperty ); } set { SetValue( JulOfferProperty, value ); } }
		public string AugOffer { get { return (string)GetValue( AugOfferProperty ); } set { SetValue( AugOfferProperty, value ); } }
		public string SepOffer { get { return (string)GetValue( SepOfferProperty ); } set { SetValue( SepOfferProperty, value ); } }
		public string OctOffer { get { return (string)GetValue( OctOfferProperty ); } set { SetValue( OctOfferProperty, value ); } }
		public string NovOffer { get { return (string)GetValue( NovOfferProperty ); } set { SetValue( NovOfferProperty, value ); } }
		public string DecOffer { get { return (string)GetValue( DecOfferProperty ); } set { SetValue( DecOfferProperty, value ); } }
		/// <summary>
		/// Employee share values are strings, so amounts keep whatever formatting the caller
		/// supplied; these accessors do no numeric conversion or validation.
		/// </summary>
		public string AllYearEmpShare { get { return (string)GetValue( AllYearEmpShareProperty ); } set { SetValue( AllYearEmpShareProperty, value ); } }
		public string JanEmpShare { get { return (string)GetValue( JanEmpShareProperty ); } set { SetValue( JanEmpShareProperty, value ); } }
		public string FebEmpShare { get { return (string)GetValue( FebEmpShareProperty ); } set { SetValue( FebEmpShareProperty, value ); } }
		public string MarEmpShare { get { return (string)GetValue( MarEmpShareProperty ); } set { SetValue( MarEmpShareProperty, value ); } }
		public string AprEmpShare { get { return (string)GetValue( AprEmpShareProperty ); } set { SetValue( AprEmpShareProperty, value ); } }
		public string MayEmpShare { get { return (string)GetValue( MayEmpShareProperty ); } set { SetValue( MayEmpShareProperty, value ); } }
		public string JunEmpShare { get { return (string)GetValue( JunEmpShareProperty ); } set { SetValue( JunEmpShareProperty, value ); } }
		public string JulEmpShare { get { return (string)GetValue( JulEmpShareProperty ); } set { SetValue( JulEmpShareProperty, value ); } }
		public string AugEmpShare { get { return (string)GetValue( AugEmpShareProperty ); } set { SetValue( AugEmpShareProperty, value ); } }
		public string SepEmpShare { get { return (string)GetValue( SepEmpShareProperty ); } set { SetValue( SepEmpShareProperty, value ); } }
		public string OctEmpShare { get { return (string)GetValue( OctEmpShareProperty ); } set { SetValue( OctEmpShareProperty, value ); } }
		public string NovEmpShare { get { return (string)GetValue( NovEmpShareProperty ); } set { SetValue( NovEmpShareProperty, value ); } }
		public string DecEmpShare { get { return (string)GetValue( DecEmpShareProperty ); } set { SetValue( DecEmpShareProperty, value ); } }
		/// <summary>
		/// The SafeHarbor codes use the same all-year plus twelve-month layout as the offer and
		/// share groups above.
		/// </summary>
		public string AllYearSafeHarbor { get { return (string)GetValue( AllYearSafeHarborProperty ); } set { SetValue( AllYearSafeHarborProperty, value ); } }
		public string JanSafeHarbor { get { return (string)GetValue( JanSafeHarborProperty ); } set { SetValue( JanSafeHarborProperty, value ); } }
		public string FebSafeHarbor { get { return (string)GetValue( FebSafeHarborProperty ); } set { SetValue( FebSafeHarborProperty, value ); } }
		public string MarSafeHarbor { get { return (string)GetValue( MarSafeHarborProperty ); } set { SetValue( MarSafeHarborProperty, value ); } }
		public string AprSafeHarbor { get { return (string)GetValue( AprSafeHarborProperty ); } set { SetValue( AprSafeHarborProperty, value ); } }
		public string MaySafeHarbor { get { return (string)GetValue( MaySafeHarborProperty ); } set { SetValue( MaySafeHarborProperty, value ); } }
		public string JunSafeHarbor { get { return (string)GetValue( JunSafeHarborProperty ); } set { SetValue( JunSafeHarborProperty, value ); } }
		public string JulSafeHarbor { get { return (string)GetValue( JulSafeHarborProperty ); } set { SetValue( JulSafeHarborProperty, value ); } }
		public string AugSafeHarbor { get { return (string)GetValue( AugSafeHarborProperty ); } set { SetValue( AugSafeHarborProperty, value ); } }
		public string SepSafeHarbor { get { return (string)GetValue( SepSafeHarborProperty ); } set { SetValue( SepSafeHarborProperty, value ); } }
		public string OctSafeHarbor { get { return (string)GetValue( OctSafeHarborProperty ); } set { SetValue( OctSafeHarborProperty, value ); } }
		public string NovSafeHarbor { get { return (string)GetValue( NovSafeHarborProperty ); } set { SetValue( NovSafeHarborProperty, value ); } }
		public string DecSafeHarbor { get { return (string)GetValue( DecSafeHarborProperty ); } set { SetValue( DecSafeHarborProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public Employee() {
			// Starts every field empty ("" for text) rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty FirstNameProperty = Entity.RegisterProperty( "FirstName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MiddleNameProperty = Entity.RegisterProperty( "MiddleName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty LastNameProperty = Entity.RegisterProperty( "LastName", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SuffixProperty = Entity.RegisterProperty( "Suffix", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SsnProperty = Entity.RegisterProperty( "Ssn", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty StreetAddressProperty = Entity.RegisterProperty( "StreetAddress", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty CityProperty = Entity.RegisterProperty( "City", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty StateProperty = Entity.RegisterProperty( "State", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty ZipCodeProperty = Entity.RegisterProperty( "ZipCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty CountryCodeProperty = Entity.RegisterProperty( "CountryCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty EmailAddressProperty = Entity.RegisterProperty( "EmailAddress", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty EmployeeIdProperty = Entity.RegisterProperty( "EmployeeId", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SortByProperty = Entity.RegisterProperty( "SortBy", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty PasswordProperty = Entity.RegisterProperty( "Password", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// IsElectronicOnly and IsEmployerSponsoredSelfInsured are the two registrations with
		/// typeof(bool); every other one is typeof(string), which is why ClearData gives these two
		/// false instead of "".
		/// </summary>
		public static readonly DependencyProperty IsElectronicOnlyProperty = Entity.RegisterProperty( "IsElectronicOnly", typeof( bool ), typeof( Employee ) );
		public static readonly DependencyProperty ProvinceProperty = Entity.RegisterProperty( "Province", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty ForeignPostalCodeProperty = Entity.RegisterProperty( "ForeignPostalCode", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty PhoneNumberProperty = Entity.RegisterProperty( "PhoneNumber", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty IsEmployerSponsoredSelfInsuredProperty = Entity.RegisterProperty( "IsEmployerSponsoredSelfInsured", typeof( bool ), typeof( Employee ) );
		public static readonly DependencyProperty PlanStartMonthProperty = Entity.RegisterProperty( "PlanStartMonth", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// The Offer, EmpShare and SafeHarbor registrations each follow the all-year, then
		/// January-to-December order of the accessors above, thirteen per group.
		/// </summary>
		public static readonly DependencyProperty AllYearOfferProperty = Entity.RegisterProperty( "AllYearOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JanOfferProperty = Entity.RegisterProperty( "JanOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty FebOfferProperty = Entity.RegisterProperty( "FebOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MarOfferProperty = Entity.RegisterProperty( "MarOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AprOfferProperty = Entity.RegisterProperty( "AprOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MayOfferProperty = Entity.RegisterProperty( "MayOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JunOfferProperty = Entity.RegisterProperty( "JunOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JulOfferProperty = Entity.RegisterProperty( "JulOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AugOfferProperty = Entity.RegisterProperty( "AugOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SepOfferProperty = Entity.RegisterProperty( "SepOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OctOfferProperty = Entity.RegisterProperty( "OctOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty NovOfferProperty = Entity.RegisterProperty( "NovOffer", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty DecOfferProperty = Entity.RegisterProperty( "DecOffer", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// EmpShare registrations use typeof(string) like the code groups, so share amounts stay
		/// text from registration through Clone.
		/// </summary>
		public static readonly DependencyProperty AllYearEmpShareProperty = Entity.RegisterProperty( "AllYearEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JanEmpShareProperty = Entity.RegisterProperty( "JanEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty FebEmpShareProperty = Entity.RegisterProperty( "FebEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MarEmpShareProperty = Entity.RegisterProperty( "MarEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AprEmpShareProperty = Entity.RegisterProperty( "AprEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MayEmpShareProperty = Entity.RegisterProperty( "MayEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JunEmpShareProperty = Entity.RegisterProperty( "JunEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JulEmpShareProperty = Entity.RegisterProperty( "JulEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AugEmpShareProperty = Entity.RegisterProperty( "AugEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SepEmpShareProperty = Entity.RegisterProperty( "SepEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OctEmpShareProperty = Entity.RegisterProperty( "OctEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty NovEmpShareProperty = Entity.RegisterProperty( "NovEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty DecEmpShareProperty = Entity.RegisterProperty( "DecEmpShare", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AllYearSafeHarborProperty = Entity.RegisterProperty( "AllYearSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JanSafeHarborProperty = Entity.RegisterProperty( "JanSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty FebSafeHarborProperty = Entity.RegisterProperty( "FebSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MarSafeHarborProperty = Entity.RegisterProperty( "MarSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AprSafeHarborProperty = Entity.RegisterProperty( "AprSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty MaySafeHarborProperty = Entity.RegisterProperty( "MaySafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JunSafeHarborProperty = Entity.RegisterProperty( "JunSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty JulSafeHarborProperty = Entity.RegisterProperty( "JulSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty AugSafeHarborProperty = Entity.RegisterProperty( "AugSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty SepSafeHarborProperty = Entity.RegisterProperty( "SepSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty OctSafeHarborProperty = Entity.RegisterProperty( "OctSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty NovSafeHarborProperty = Entity.RegisterProperty( "NovSafeHarbor", typeof( string ), typeof( Employee ) );
		public static readonly DependencyProperty DecSafeHarborProperty = Entity.RegisterProperty( "DecSafeHarbor", typeof( string ), typeof( Employee ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ssn; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast requires original to be an Employee; any other Entity subtype throws
			// InvalidCastException, and a null original fails at the EntityId read below.
			var o = (Employee)original;
			// After this line the object carries the original's EntityId, and VisualId follows
			// once Ssn is copied a few lines later.
			EntityId = o.EntityId;
			// All fifty-nine properties are assigned, the same set ClearData resets, so no value
			// from this object's earlier state survives the copy. Strings are immutable, so
			// sharing the original's string instances cannot let a later edit to one object change
			// the other.
			FirstName = o.FirstName;
			MiddleName = o.MiddleName;
			LastName = o.LastName;
			Suffix = o.Suffix;
			Ssn = o.Ssn;
			StreetAddress = o.StreetAddress;
			City = o.City;
			State = o.State;
			ZipCode = o.ZipCode;
			CountryCode = o.CountryCode;
			EmailAddress = o.EmailAddress;
			EmployeeId = o.EmployeeId;
			SortBy = o.SortBy;
			// Password is copied with the other text fields, so the clone holds the same value as
			// the original.
			Password = o.Password;
			IsElectronicOnly = o.IsElectronicOnly;
			Province = o.Province;
			ForeignPostalCode = o.ForeignPostalCode;
			PhoneNumber = o.PhoneNumber;
			IsEmployerSponsoredSelfInsured = o.IsEmployerSponsoredSelfInsured;
			PlanStartMonth = o.PlanStartMonth;
			// Each assignment touches one property only, so the order of these lines does not
			// change the result.
			AllYearOffer = o.AllYearOffer;
			JanOffer = o.JanOffer;
			FebOffer = o.FebOffer;
			MarOffer = o.MarOffer;
			AprOffer = o.AprOffer;
			MayOffer = o.MayOffer;
			JunOffer = o.JunOffer;
			JulOffer = o.JulOffer;
			AugOffer = o.AugOffer;
			SepOffer = o.SepOffer;
			OctOffer = o.OctOffer;
			NovOffer = o.NovOffer;
			DecOffer = o.DecOffer;
			// Employee share cells are copied as strings, so the clone keeps the original's exact
			// text, formatting included.
			AllYearEmpShare = o.AllYearEmpShare;
			JanEmpShare = o.JanEmpShare;
			FebEmpShare = o.FebEmpShare;
			MarEmpShare = o.MarEmpShare;
			AprEmpShare = o.AprEmpShare;
			MayEmpShare = o.MayEmpShare;
			JunEmpShare = o.JunEmpShare;
			JulEmpShare = o.JulEmpShare;
			AugEmpShare = o.AugEmpShare;
			SepEmpShare = o.SepEmpShare;
			OctEmpShare = o.OctEmpShare;
			NovEmpShare = o.NovEmpShare;
			DecEmpShare = o.DecEmpShare;
			AllYearSafeHarbor = o.AllYearSafeHarbor;
			JanSafeHarbor = o.JanSafeHarbor;
			FebSafeHarbor = o.FebSafeHarbor;
			MarSafeHarbor = o.MarSafeHarbor;
			AprSafeHarbor = o.AprSafeHarbor;
			MaySafeHarbor = o.MaySafeHarbor;
			JunSafeHarbor = o.JunSafeHarbor;
			JulSafeHarbor = o.JulSafeHarbor;
			AugSafeHarbor = o.AugSafeHarbor;
			SepSafeHarbor = o.SepSafeHarbor;
			OctSafeHarbor = o.OctSafeHarbor;
			NovSafeHarbor = o.NovSafeHarbor;
			DecSafeHarbor = o.DecSafeHarbor;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// IgnoreOnChange is set before the first reset and cleared after the last, so every
			// assignment in between runs with it true; it is false on return whatever its value on
			// entry.
			IgnoreOnChange = true;
			FirstName = "";
			MiddleName = "";
			LastName = "";
			Suffix = "";
			Ssn = "";
			StreetAddress = "";
			City = "";
			State = "";
			ZipCode = "";
			// CountryCode is the one text property reset to null instead of "", so readers of a
			// freshly cleared Employee must allow for a null country code while every other string
			// is empty.
			CountryCode = null;
			EmailAddress = "";
			EmployeeId = "";
			SortBy = "";
			Password = "";
			// Storing false in both bool properties is what lets their unboxing getters work on a
			// new instance.
			IsElectronicOnly = false;
			Province = "";
			ForeignPostalCode = "";
			PhoneNumber = "";
			IsEmployerSponsoredSelfInsured = false;
			PlanStartMonth = "";
			// All thirty-nine code cells (three groups of thirteen) are reset to "", so an empty
			// string, not null, marks a cell with no code entered.
			AllYearOffer = "";
			JanOffer = "";
			FebOffer = "";
			MarOffer = "";
			AprOffer = "";
			MayOffer = "";
			JunOffer = "";
			JulOffer = "";
			AugOffer = "";
			SepOffer = "";
			OctOffer = "";
			NovOffer = "";
			DecOffer = "";
			AllYearEmpShare = "";
			JanEmpShare = "";
			FebEmpShare = "";
			MarEmpShare = "";
			AprEmpShare = "";
			MayEmpShare = "";
			JunEmpShare = "";
			JulEmpShare = "";
			AugEmpShare = "";
			SepEmpShare = "";
			OctEmpShare = "";
			NovEmpShare = "";
			DecEmpShare = "";
			AllYearSafeHarbor = "";
			JanSafeHarbor = "";
			FebSafeHarbor = "";
			MarSafeHarbor = "";
			AprSafeHarbor = "";
			MaySafeHarbor = "";
			JunSafeHarbor = "";
			JulSafeHarbor = "";
			AugSafeHarbor = "";
			SepSafeHarbor = "";
			OctSafeHarbor = "";
			NovSafeHarbor = "";
			DecSafeHarbor = "";
			// A property added to this class needs a reset here and an assignment in Clone, so
			// that both methods keep covering the same set.
			IgnoreOnChange = false;
		}
	}
}
