/*
 * Holds the 2015 1095-B filer as dependency properties in four groups: the filer's own identity,
 * address and contact; a designated government entity block (Dge*) with its own flag; vendor and
 * password text; and an other coverage provider block (Ocp*) with its own flag. The constructor
 * and ClearData set every text field to "" and both flags to false. Clone copies every field, plus
 * EntityId, from another Company. CoverageProvider.GetUniqueCoverageProviders reads the Ocp*
 * values by name strings and turns them into a provider entry, so those names are shared with that
 * code.
 */
using System.Windows;

namespace AcaSupport.F1095B.Y2015 {
	/// <summary>
	/// The issuer or employer of 2015 1095-B forms (1094-B), with its covered employees.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Company:AcaSupport.Prototypes.Company {
		/// <summary>
		/// Each wrapper stores its value in the dependency property of the same name declared
		/// below. A field added here also needs a registration, a line in Clone and a line in
		/// ClearData; without them, copies and resets skip it.
		/// </summary>
		public string Ein { get { return (string)GetValue( EinProperty ); } set { SetValue( EinProperty, value ); } }
		public string CompanyName { get { return (string)GetValue( CompanyNameProperty ); } set { SetValue( CompanyNameProperty, value ); } }
		public string TradeName { get { return (string)GetValue( TradeNameProperty ); } set { SetValue( TradeNameProperty, value ); } }
		public string AddressLine1 { get { return (string)GetValue( AddressLine1Property ); } set { SetValue( AddressLine1Property, value ); } }
		public string AddressLine2 { get { return (string)GetValue( AddressLine2Property ); } set { SetValue( AddressLine2Property, value ); } }
		public string City { get { return (string)GetValue( CityProperty ); } set { SetValue( CityProperty, value ); } }
		public string State { get { return (string)GetValue( StateProperty ); } set { SetValue( StateProperty, value ); } }
		public string Zip { get { return (string)GetValue( ZipProperty ); } set { SetValue( ZipProperty, value ); } }
		public string CountryCode { get { return (string)GetValue( CountryCodeProperty ); } set { SetValue( CountryCodeProperty, value ); } }
		public string ForeignState { get { return (string)GetValue( ForeignStateProperty ); } set { SetValue( ForeignStateProperty, value ); } }
		public string ForeignZip { get { return (string)GetValue( ForeignZipProperty ); } set { SetValue( ForeignZipProperty, value ); } }
		/// <summary>
		/// The contact name is kept in separate parts (first, middle, last, suffix, title); nothing
		/// in this class joins them.
		/// </summary>
		public string ContactFirst { get { return (string)GetValue( ContactFirstProperty ); } set { SetValue( ContactFirstProperty, value ); } }
		public string ContactMiddle { get { return (string)GetValue( ContactMiddleProperty ); } set { SetValue( ContactMiddleProperty, value ); } }
		public string ContactLast { get { return (string)GetValue( ContactLastProperty ); } set { SetValue( ContactLastProperty, value ); } }
		public string ContactSuffix { get { return (string)GetValue( ContactSuffixProperty ); } set { SetValue( ContactSuffixProperty, value ); } }
		public string ContactTitle { get { return (string)GetValue( ContactTitleProperty ); } set { SetValue( ContactTitleProperty, value ); } }
		public string ContactPhone { get { return (string)GetValue( ContactPhoneProperty ); } set { SetValue( ContactPhoneProperty, value ); } }
		public string ContactPhoneExt { get { return (string)GetValue( ContactPhoneExtProperty ); } set { SetValue( ContactPhoneExtProperty, value ); } }
		/// <summary>
		/// Gates nothing in this class: the Dge* fields are kept, copied and cleared whether this
		/// is true or false.
		/// </summary>
		public bool IsDesignatedGovernmentEntity { get { return (bool)GetValue( IsDesignatedGovernmentEntityProperty ); } set { SetValue( IsDesignatedGovernmentEntityProperty, value ); } }
		public string DgeCompanyName { get { return (string)GetValue( DgeCompanyNameProperty ); } set { SetValue( DgeCompanyNameProperty, value ); } }
		public string DgeTradeName { get { return (string)GetValue( DgeTradeNameProperty ); } set { SetValue( DgeTradeNameProperty, value ); } }
		/// <summary>
		/// DgeEin has no part in VisualId; only Ein identifies the company in its collection.
		/// </summary>
		public string DgeEin { get { return (string)GetValue( DgeEinProperty ); } set { SetValue( DgeEinProperty, value ); } }
		public string DgeAddressLine1 { get { return (string)GetValue( DgeAddressLine1Property ); } set { SetValue( DgeAddressLine1Property, value ); } }
		public string DgeAddressLine2 { get { return (string)GetValue( DgeAddressLine2Property ); } set { SetValue( DgeAddressLine2Property, value ); } }
		public string DgeCity { get { return (string)GetValue( DgeCityProperty ); } set { SetValue( DgeCityProperty, value ); } }
		public string DgeState { get { return (string)GetValue( DgeStateProperty ); } set { SetValue( DgeStateProperty, value ); } }
		public string DgeZip { get { return (string)GetValue( DgeZipProperty ); } set { SetValue( DgeZipProperty, value ); } }
		public string DgeCountryCode { get { return (string)GetValue( DgeCountryCodeProperty ); } set { SetValue( DgeCountryCodeProperty, value ); } }
		public string DgeForeignState { get { return (string)GetValue( DgeForeignStateProperty ); } set { SetValue( DgeForeignStateProperty, value ); } }
		public string DgeForeignZip { get { return (string)GetValue( DgeForeignZipProperty ); } set { SetValue( DgeForeignZipProperty, value ); } }
		/// <summary>
		/// The Dge contact name fields carry a Name suffix (DgeContactFirstName), while the filer's
		/// own contact fields do not (ContactFirst); code that maps one block to the other has to
		/// pair them by hand.
		/// </summary>
		public string DgeContactFirstName { get { return (string)GetValue( DgeContactFirstNameProperty ); } set { SetValue( DgeContactFirstNameProperty, value ); } }
		public string DgeContactMiddleName { get { return (string)GetValue( DgeContactMiddleNameProperty ); } set { SetValue( DgeContactMiddleNameProperty, value ); } }
		public string DgeContactLastName { get { return (string)GetValue( DgeContactLastNameProperty ); } set { SetValue( DgeContactLastNameProperty, value ); } }
		public string DgeContactNameSuffix { get { return (string)GetValue( DgeContactNameSuffixProperty ); } set { SetValue( DgeContactNameSuffixProperty, value ); } }
		public string DgeContactPhone { get { return (string)GetValue( DgeContactPhoneProperty ); } set { SetValue( DgeContactPhoneProperty, value ); } }
		public string DgeContactPhoneExt { get { return (string)GetValue( DgeContactPhoneExtProperty ); } set { SetValue( DgeContactPhoneExtProperty, value ); } }
		/// <summary>
		/// Plain text values, copied by Clone and cleared to "" like the other text fields.
		/// </summary>
		public string VendorApp { get { return (string)GetValue( VendorAppProperty ); } set { SetValue( VendorAppProperty, value ); } }
		public string Password { get { return (string)GetValue( PasswordProperty ); } set { SetValue( PasswordProperty, value ); } }
		/// <summary>
		/// CoverageProvider.GetUniqueCoverageProviders does not read this flag. Its add step
		/// decides from OcpEin, so the company is skipped when OcpEin is empty, even if this flag
		/// is true.
		/// </summary>
		public bool IsOtherCoverageProvider { get { return (bool)GetValue( IsOtherCoverageProviderProperty ); } set { SetValue( IsOtherCoverageProviderProperty, value ); } }
		public string OcpCompanyName { get { return (string)GetValue( OcpCompanyNameProperty ); } set { SetValue( OcpCompanyNameProperty, value ); } }
		/// <summary>
		/// Becomes the provider's AdditionalCompanyName when GetUniqueCoverageProviders builds a
		/// provider from the company.
		/// </summary>
		public string OcpTradeName { get { return (string)GetValue( OcpTradeNameProperty ); } set { SetValue( OcpTradeNameProperty, value ); } }
		/// <summary>
		/// Together with OcpCompanyName, this forms the provider's OcpId through
		/// CoverageProvider.MakeOcpId, so changing either one makes the company's entry count as a
		/// different provider.
		/// </summary>
		public string OcpEin { get { return (string)GetValue( OcpEinProperty ); } set { SetValue( OcpEinProperty, value ); } }
		/// <summary>
		/// The company names its provider address OcpAddressLine1/2 and its zip OcpZip, where an
		/// employee uses OcpAddress1/2 and OcpZipCode. GetUniqueCoverageProviders passes these
		/// exact strings, so a rename here must be made there too.
		/// </summary>
		public string OcpAddressLine1 { get { return (string)GetValue( OcpAddressLine1Property ); } set { SetValue( OcpAddressLine1Property, value ); } }
		public string OcpAddressLine2 { get { return (string)GetValue( OcpAddressLine2Property ); } set { SetValue( OcpAddressLine2Property, value ); } }
		public string OcpCity { get { return (string)GetValue( OcpCityProperty ); } set { SetValue( OcpCityProperty, value ); } }
		public string OcpState { get { return (string)GetValue( OcpStateProperty ); } set { SetValue( OcpStateProperty, value ); } }
		public string OcpZip { get { return (string)GetValue( OcpZipProperty ); } set { SetValue( OcpZipProperty, value ); } }
		public string OcpCountryCode { get { return (string)GetValue( OcpCountryCodeProperty ); } set { SetValue( OcpCountryCodeProperty, value ); } }
		public string OcpForeignState { get { return (string)GetValue( OcpForeignStateProperty ); } set { SetValue( OcpForeignStateProperty, value ); } }
		public string OcpForeignZip { get { return (string)GetValue( OcpForeignZipProperty ); } set { SetValue( OcpForeignZipProperty, value ); } }
		public string OcpContactPhone { get { return (string)GetValue( OcpContactPhoneProperty ); } set { SetValue( OcpContactPhoneProperty, value ); } }
		public string OcpContactPhoneExt { get { return (string)GetValue( OcpContactPhoneExtProperty ); } set { SetValue( OcpContactPhoneExtProperty, value ); } }

		/// <summary>
		/// Constructor
		/// </summary>
		public Company() {
			// Starts every field empty ("" for text) rather than null.
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty EinProperty = Entity.RegisterProperty( "Ein", typeof( string ), typeof( Company ) );
		/// <summary>
		/// Static fields, set once for the type before any instance is built, so the constructor's
		/// ClearData can already use them.
		/// </summary>
		public static readonly DependencyProperty CompanyNameProperty = Entity.RegisterProperty( "CompanyName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty TradeNameProperty = Entity.RegisterProperty( "TradeName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AddressLine1Property = Entity.RegisterProperty( "AddressLine1", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AddressLine2Property = Entity.RegisterProperty( "AddressLine2", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty CityProperty = Entity.RegisterProperty( "City", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty StateProperty = Entity.RegisterProperty( "State", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ZipProperty = Entity.RegisterProperty( "Zip", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty CountryCodeProperty = Entity.RegisterProperty( "CountryCode", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ForeignStateProperty = Entity.RegisterProperty( "ForeignState", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ForeignZipProperty = Entity.RegisterProperty( "ForeignZip", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactFirstProperty = Entity.RegisterProperty( "ContactFirst", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactMiddleProperty = Entity.RegisterProperty( "ContactMiddle", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactLastProperty = Entity.RegisterProperty( "ContactLast", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactSuffixProperty = Entity.RegisterProperty( "ContactSuffix", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactTitleProperty = Entity.RegisterProperty( "ContactTitle", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactPhoneProperty = Entity.RegisterProperty( "ContactPhone", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty ContactPhoneExtProperty = Entity.RegisterProperty( "ContactPhoneExt", typeof( string ), typeof( Company ) );
		/// <summary>
		/// Registered as bool; ClearData gives it false, so the (bool) cast in its getter unboxes a
		/// value rather than null.
		/// </summary>
		public static readonly DependencyProperty IsDesignatedGovernmentEntityProperty = Entity.RegisterProperty( "IsDesignatedGovernmentEntity", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty DgeCompanyNameProperty = Entity.RegisterProperty( "DgeCompanyName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeTradeNameProperty = Entity.RegisterProperty( "DgeTradeName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeEinProperty = Entity.RegisterProperty( "DgeEin", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeAddressLine1Property = Entity.RegisterProperty( "DgeAddressLine1", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeAddressLine2Property = Entity.RegisterProperty( "DgeAddressLine2", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeCityProperty = Entity.RegisterProperty( "DgeCity", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeStateProperty = Entity.RegisterProperty( "DgeState", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeZipProperty = Entity.RegisterProperty( "DgeZip", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeCountryCodeProperty = Entity.RegisterProperty( "DgeCountryCode", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeForeignStateProperty = Entity.RegisterProperty( "DgeForeignState", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeForeignZipProperty = Entity.RegisterProperty( "DgeForeignZip", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeContactFirstNameProperty = Entity.RegisterProperty( "DgeContactFirstName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeContactMiddleNameProperty = Entity.RegisterProperty( "DgeContactMiddleName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeContactLastNameProperty = Entity.RegisterProperty( "DgeContactLastName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeContactNameSuffixProperty = Entity.RegisterProperty( "DgeContactNameSuffix", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeContactPhoneProperty = Entity.RegisterProperty( "DgeContactPhone", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DgeContactPhoneExtProperty = Entity.RegisterProperty( "DgeContactPhoneExt", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty VendorAppProperty = Entity.RegisterProperty( "VendorApp", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty PasswordProperty = Entity.RegisterProperty( "Password", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty IsOtherCoverageProviderProperty = Entity.RegisterProperty( "IsOtherCoverageProvider", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty OcpCompanyNameProperty = Entity.RegisterProperty( "OcpCompanyName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpTradeNameProperty = Entity.RegisterProperty( "OcpTradeName", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpEinProperty = Entity.RegisterProperty( "OcpEin", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpAddressLine1Property = Entity.RegisterProperty( "OcpAddressLine1", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpAddressLine2Property = Entity.RegisterProperty( "OcpAddressLine2", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpCityProperty = Entity.RegisterProperty( "OcpCity", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpStateProperty = Entity.RegisterProperty( "OcpState", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpZipProperty = Entity.RegisterProperty( "OcpZip", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpCountryCodeProperty = Entity.RegisterProperty( "OcpCountryCode", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpForeignStateProperty = Entity.RegisterProperty( "OcpForeignState", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpForeignZipProperty = Entity.RegisterProperty( "OcpForeignZip", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpContactPhoneProperty = Entity.RegisterProperty( "OcpContactPhone", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OcpContactPhoneExtProperty = Entity.RegisterProperty( "OcpContactPhoneExt", typeof( string ), typeof( Company ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ein; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast throws InvalidCastException when original is not a Company, and a null
			// original fails at the next line.
			var o = (Company)original;
			// EntityId is copied too, so the copy and the original stand for the same entity
			// rather than two.
			EntityId = o.EntityId;
			// Unlike ClearData, Clone leaves IgnoreOnChange as it is, so each assignment below
			// goes through whatever change handling the base class applies at that moment.
			Ein = o.Ein;
			// Strings are immutable, so sharing the references is enough: a later assignment on
			// either object replaces its own value and leaves the other's alone.
			CompanyName = o.CompanyName;
			TradeName = o.TradeName;
			AddressLine1 = o.AddressLine1;
			AddressLine2 = o.AddressLine2;
			City = o.City;
			State = o.State;
			Zip = o.Zip;
			CountryCode = o.CountryCode;
			ForeignState = o.ForeignState;
			ForeignZip = o.ForeignZip;
			ContactFirst = o.ContactFirst;
			ContactMiddle = o.ContactMiddle;
			ContactLast = o.ContactLast;
			ContactSuffix = o.ContactSuffix;
			ContactTitle = o.ContactTitle;
			ContactPhone = o.ContactPhone;
			ContactPhoneExt = o.ContactPhoneExt;
			// The flag is copied together with its Dge* block, so the copy's block matches the
			// original's whatever the flag says.
			IsDesignatedGovernmentEntity = o.IsDesignatedGovernmentEntity;
			DgeCompanyName = o.DgeCompanyName;
			DgeTradeName = o.DgeTradeName;
			DgeEin = o.DgeEin;
			DgeAddressLine1 = o.DgeAddressLine1;
			DgeAddressLine2 = o.DgeAddressLine2;
			DgeCity = o.DgeCity;
			DgeState = o.DgeState;
			DgeZip = o.DgeZip;
			DgeCountryCode = o.DgeCountryCode;
			DgeForeignState = o.DgeForeignState;
			DgeForeignZip = o.DgeForeignZip;
			DgeContactFirstName = o.DgeContactFirstName;
			DgeContactMiddleName = o.DgeContactMiddleName;
			DgeContactLastName = o.DgeContactLastName;
			DgeContactNameSuffix = o.DgeContactNameSuffix;
			DgeContactPhone = o.DgeContactPhone;
			DgeContactPhoneExt = o.DgeContactPhoneExt;
			VendorApp = o.VendorApp;
			Password = o.Password;
			IsOtherCoverageProvider = o.IsOtherCoverageProvider;
			OcpCompanyName = o.OcpCompanyName;
			OcpTradeName = o.OcpTradeName;
			// OcpEin and OcpCompanyName both come across, so the copy yields the same OcpId as the
			// original in GetUniqueCoverageProviders.
			OcpEin = o.OcpEin;
			OcpAddressLine1 = o.OcpAddressLine1;
			OcpAddressLine2 = o.OcpAddressLine2;
			OcpCity = o.OcpCity;
			OcpState = o.OcpState;
			OcpZip = o.OcpZip;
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
			// Set before the first assignment, so every reset below is made with it on.
			IgnoreOnChange = true;
			// Text fields get "" rather than null, so right after construction or a reset no text
			// getter returns null.
			Ein = "";
			CompanyName = "";
			TradeName = "";
			AddressLine1 = "";
			AddressLine2 = "";
			City = "";
			State = "";
			Zip = "";
			CountryCode = "";
			ForeignState = "";
			ForeignZip = "";
			ContactFirst = "";
			ContactMiddle = "";
			ContactLast = "";
			ContactSuffix = "";
			ContactTitle = "";
			ContactPhone = "";
			ContactPhoneExt = "";
			// Both flags go to false, so a reset company is neither a designated government entity
			// nor marked as an other coverage provider.
			IsDesignatedGovernmentEntity = false;
			DgeCompanyName = "";
			DgeTradeName = "";
			DgeEin = "";
			DgeAddressLine1 = "";
			DgeAddressLine2 = "";
			DgeCity = "";
			DgeState = "";
			DgeZip = "";
			DgeCountryCode = "";
			DgeForeignState = "";
			DgeForeignZip = "";
			DgeContactFirstName = "";
			DgeContactMiddleName = "";
			DgeContactLastName = "";
			DgeContactNameSuffix = "";
			DgeContactPhone = "";
			DgeContactPhoneExt = "";
			VendorApp = "";
			Password = "";
			IsOtherCoverageProvider = false;
			OcpCompanyName = "";
			OcpTradeName = "";
			// An empty OcpEin makes GetUniqueCoverageProviders skip the company, so after a reset
			// it adds no provider of its own.
			OcpEin = "";
			OcpAddressLine1 = "";
			OcpAddressLine2 = "";
			OcpCity = "";
			OcpState = "";
			OcpZip = "";
			OcpCountryCode = "";
			OcpForeignState = "";
			OcpForeignZip = "";
			OcpContactPhone = "";
			OcpContactPhoneExt = "";
			// Set to false unconditionally rather than restored: if IgnoreOnChange was already
			// true before the call, it is false afterwards.
			IgnoreOnChange = false;
		}
	}
}
