/*
 * Holds one applicable large employer's data for a 2015 1094-C as WPF dependency properties. Each
 * field has a typed CLR wrapper over GetValue/SetValue and a static DependencyProperty registered
 * through Entity.RegisterProperty. The constructor runs ClearData, so every field holds "", false
 * or null from the start. Clone copies another Company's fields, EntityId included, into this one,
 * and VisualId exposes Ein as the record's id. A new field takes four edits that must stay in
 * step: the wrapper, the registration, a line in Clone and a line in ClearData.
 */
using System.Windows;

namespace AcaSupport.F1095C.Y2015 {
	/// <summary>
	/// The applicable large employer (ALE member) of a 2015 1094-C transmittal, with its employees.
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Company:AcaSupport.Prototypes.Company {
		/// <summary>
		/// Ein is also the record's VisualId, so after construction or ClearData the id is "" until
		/// a value is set. Like every wrapper here, the getter casts the object from GetValue to
		/// the declared type. For a string field that cast turns a stored null into null rather
		/// than throwing.
		/// </summary>
		public string Ein { get { return (string)GetValue( EinProperty ); } set { SetValue( EinProperty, value ); } }
		public string CompanyName { get { return (string)GetValue( CompanyNameProperty ); } set { SetValue( CompanyNameProperty, value ); } }
		public string TradeName { get { return (string)GetValue( TradeNameProperty ); } set { SetValue( TradeNameProperty, value ); } }
		/// <summary>
		/// The domestic address lines, City, State and Zip sit beside the foreign fields below.
		/// Nothing in this class picks one set or clears the other when CountryCode changes; both
		/// are stored side by side.
		/// </summary>
		public string AddressLine1 { get { return (string)GetValue( AddressLine1Property ); } set { SetValue( AddressLine1Property, value ); } }
		public string AddressLine2 { get { return (string)GetValue( AddressLine2Property ); } set { SetValue( AddressLine2Property, value ); } }
		public string City { get { return (string)GetValue( CityProperty ); } set { SetValue( CityProperty, value ); } }
		public string State { get { return (string)GetValue( StateProperty ); } set { SetValue( StateProperty, value ); } }
		public string Zip { get { return (string)GetValue( ZipProperty ); } set { SetValue( ZipProperty, value ); } }
		/// <summary>
		/// CountryCode, ForeignState and ForeignZip are plain strings with no link in this class to
		/// HasForeignAddresses. Nothing here derives that flag from these values or checks them
		/// against it.
		/// </summary>
		public string CountryCode { get { return (string)GetValue( CountryCodeProperty ); } set { SetValue( CountryCodeProperty, value ); } }
		public string ForeignState { get { return (string)GetValue( ForeignStateProperty ); } set { SetValue( ForeignStateProperty, value ); } }
		public string ForeignZip { get { return (string)GetValue( ForeignZipProperty ); } set { SetValue( ForeignZipProperty, value ); } }
		/// <summary>
		/// The contact's name parts, title, phone and extension are each a separate property.
		/// Nothing here joins or formats them, so a binding to one part reads and writes only that
		/// part.
		/// </summary>
		public string ContactFirst { get { return (string)GetValue( ContactFirstProperty ); } set { SetValue( ContactFirstProperty, value ); } }
		public string ContactMiddle { get { return (string)GetValue( ContactMiddleProperty ); } set { SetValue( ContactMiddleProperty, value ); } }
		public string ContactLast { get { return (string)GetValue( ContactLastProperty ); } set { SetValue( ContactLastProperty, value ); } }
		public string ContactSuffix { get { return (string)GetValue( ContactSuffixProperty ); } set { SetValue( ContactSuffixProperty, value ); } }
		/// <summary>
		/// ContactTitle has no counterpart among the Dge fields, which carry name parts and phone
		/// but no title.
		/// </summary>
		public string ContactTitle { get { return (string)GetValue( ContactTitleProperty ); } set { SetValue( ContactTitleProperty, value ); } }
		public string ContactPhone { get { return (string)GetValue( ContactPhoneProperty ); } set { SetValue( ContactPhoneProperty, value ); } }
		public string ContactPhoneExt { get { return (string)GetValue( ContactPhoneExtProperty ); } set { SetValue( ContactPhoneExtProperty, value ); } }
		/// <summary>
		/// A non-nullable bool. The getter unboxes with (bool), which would throw if the stored
		/// value were null. The constructor's ClearData sets false, so a new Company has a bool to
		/// read here, and the other plain bool wrappers depend on the same reset.
		/// </summary>
		public bool IsDesignatedGovernmentEntity { get { return (bool)GetValue( IsDesignatedGovernmentEntityProperty ); } set { SetValue( IsDesignatedGovernmentEntityProperty, value ); } }
		/// <summary>
		/// The Dge fields repeat the company's name, EIN, address and contact fields. They are set,
		/// copied and cleared whatever IsDesignatedGovernmentEntity holds, since nothing in this
		/// class consults that flag.
		/// </summary>
		public string DgeCompanyName { get { return (string)GetValue( DgeCompanyNameProperty ); } set { SetValue( DgeCompanyNameProperty, value ); } }
		public string DgeTradeName { get { return (string)GetValue( DgeTradeNameProperty ); } set { SetValue( DgeTradeNameProperty, value ); } }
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
		/// The Dge contact uses FirstName, MiddleName, LastName and NameSuffix, while the company
		/// contact uses First, Middle, Last and Suffix. The registered name strings follow the same
		/// spellings, so code that addresses either set by name must use that set's own form.
		/// </summary>
		public string DgeContactFirstName { get { return (string)GetValue( DgeContactFirstNameProperty ); } set { SetValue( DgeContactFirstNameProperty, value ); } }
		public string DgeContactMiddleName { get { return (string)GetValue( DgeContactMiddleNameProperty ); } set { SetValue( DgeContactMiddleNameProperty, value ); } }
		public string DgeContactLastName { get { return (string)GetValue( DgeContactLastNameProperty ); } set { SetValue( DgeContactLastNameProperty, value ); } }
		public string DgeContactNameSuffix { get { return (string)GetValue( DgeContactNameSuffixProperty ); } set { SetValue( DgeContactNameSuffixProperty, value ); } }
		public string DgeContactPhone { get { return (string)GetValue( DgeContactPhoneProperty ); } set { SetValue( DgeContactPhoneProperty, value ); } }
		public string DgeContactPhoneExt { get { return (string)GetValue( DgeContactPhoneExtProperty ); } set { SetValue( DgeContactPhoneExtProperty, value ); } }
		public string VendorApp { get { return (string)GetValue( VendorAppProperty ); } set { SetValue( VendorAppProperty, value ); } }
		/// <summary>
		/// Password is an ordinary string property here: ClearData blanks it and Clone copies it
		/// with the other fields.
		/// </summary>
		public string Password { get { return (string)GetValue( PasswordProperty ); } set { SetValue( PasswordProperty, value ); } }
		/// <summary>
		/// IsAuthoritativeTransmittal is a plain bool, so unlike the three bool? fields below it
		/// has no unset state; a cleared Company reads false.
		/// </summary>
		public bool IsAuthoritativeTransmittal { get { return (bool)GetValue( IsAuthoritativeTransmittalProperty ); } set { SetValue( IsAuthoritativeTransmittalProperty, value ); } }
		/// <summary>
		/// The form count is kept as text, so "" after ClearData differs from "0". Nothing in this
		/// class checks that it holds digits or compares it with the employees.
		/// </summary>
		public string TotalNumberOfFormsFiled { get { return (string)GetValue( TotalNumberOfFormsFiledProperty ); } set { SetValue( TotalNumberOfFormsFiledProperty, value ); } }
		/// <summary>
		/// One of three bool? fields, with IsSelfInsuredEmployer and AreAllEmployeesIncluded.
		/// ClearData sets these to null, a third state that a plain bool cannot hold, and the
		/// getter's (bool?) cast passes that null through.
		/// </summary>
		public bool? IsAggregatedAleGroupMember { get { return (bool?)GetValue( IsAggregatedAleGroupMemberProperty ); } set { SetValue( IsAggregatedAleGroupMemberProperty, value ); } }
		/// <summary>
		/// This flag and the three after it are independent bools. Any number of them may be true
		/// at once, since nothing here makes them exclusive.
		/// </summary>
		public bool HasCoeQualifyingOfferMethod { get { return (bool)GetValue( HasCoeQualifyingOfferMethodProperty ); } set { SetValue( HasCoeQualifyingOfferMethodProperty, value ); } }
		public bool HasCoeQualifyingOfferMethodTransitionRelief { get { return (bool)GetValue( HasCoeQualifyingOfferMethodTransitionReliefProperty ); } set { SetValue( HasCoeQualifyingOfferMethodTransitionReliefProperty, value ); } }
		public bool HasCoeSection4980HTransitionRelief { get { return (bool)GetValue( HasCoeSection4980HTransitionReliefProperty ); } set { SetValue( HasCoeSection4980HTransitionReliefProperty, value ); } }
		public bool HasCoe98PctOfferMethod { get { return (bool)GetValue( HasCoe98PctOfferMethodProperty ); } set { SetValue( HasCoe98PctOfferMethodProperty, value ); } }
		public bool? IsSelfInsuredEmployer { get { return (bool?)GetValue( IsSelfInsuredEmployerProperty ); } set { SetValue( IsSelfInsuredEmployerProperty, value ); } }
		public bool? AreAllEmployeesIncluded { get { return (bool?)GetValue( AreAllEmployeesIncludedProperty ); } set { SetValue( AreAllEmployeesIncludedProperty, value ); } }
		public bool HasForeignAddresses { get { return (bool)GetValue( HasForeignAddressesProperty ); } set { SetValue( HasForeignAddressesProperty, value ); } }
		/// <summary>
		/// First of five groups of thirteen fields (MinCovOffer, FullTimeEmpCount, TotalEmpCount,
		/// AggregatedGroup, SafeHarbor), each an AllYear value plus Jan through Dec. Nothing in
		/// this class ties the AllYear field to the months: setting it changes no month, and
		/// setting all twelve months changes no AllYear.
		/// </summary>
		public bool AllYearMinCovOffer { get { return (bool)GetValue( AllYearMinCovOfferProperty ); } set { SetValue( AllYearMinCovOfferProperty, value ); } }
		/// <summary>
		/// Each month is a separate property rather than an array entry, so code that walks the
		/// months must name all twelve, as Clone and ClearData do.
		/// </summary>
		public bool JanMinCovOffer { get { return (bool)GetValue( JanMinCovOfferProperty ); } set { SetValue( JanMinCovOfferProperty, value ); } }
		public bool FebMinCovOffer { get { return (bool)GetValue( FebMinCovOfferProperty ); } set { SetValue( FebMinCovOfferProperty, value ); } }
		public bool MarMinCovOffer { get { return (bool)GetValue( MarMinCovOfferProperty ); } set { SetValue( MarMinCovOfferProperty, value ); } }
		public bool AprMinCovOffer { get { return (bool)GetValue( AprMinCovOfferProperty ); } set { SetValue( AprMinCovOfferProperty, value ); } }
		public bool MayMinCovOffer { get { return (bool)GetValue( MayMinCovOfferProperty ); } set { SetValue( MayMinCovOfferProperty, value ); } }
		public bool JunMinCovOffer { get { return (bool)GetValue( JunMinCovOfferProperty ); } set { SetValue( JunMinCovOfferProperty, value ); } }
		public bool JulMinCovOffer { get { return (bool)GetValue( JulMinCovOfferProperty ); } set { SetValue( JulMinCovOfferProperty, value ); } }
		public bool AugMinCovOffer { get { return (bool)GetValue( AugMinCovOfferProperty ); } set { SetValue( AugMinCovOfferProperty, value ); } }
		public bool SepMinCovOffer { get { return (bool)GetValue( SepMinCovOfferProperty ); } set { SetValue( SepMinCovOfferProperty, value ); } }
		public bool OctMinCovOffer { get { return (bool)GetValue( OctMinCovOfferProperty ); } set { SetValue( OctMinCovOfferProperty, value ); } }
		public bool NovMinCovOffer { get { return (bool)GetValue( NovMinCovOfferProperty ); } set { SetValue( NovMinCovOfferProperty, value ); } }
		public bool DecMinCovOffer { get { return (bool)GetValue( DecMinCovOfferProperty ); } set { SetValue( DecMinCovOfferProperty, value ); } }
		/// <summary>
		/// Employee counts are strings like TotalNumberOfFormsFiled. A blank month is "" rather
		/// than zero, and arithmetic on them needs the text parsed first.
		/// </summary>
		public string AllYearFullTimeEmpCount { get { return (string)GetValue( AllYearFullTimeEmpCountProperty ); } set { SetValue( AllYearFullTimeEmpCountProperty, value ); } }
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
		/// TotalEmpCount runs parallel to FullTimeEmpCount month by month. In this class the two
		/// groups are unrelated: no value in one is derived from or compared with the other.
		/// </summary>
		public string AllYearTotalEmpCount { get { return (string)GetValue( AllYearTotalEmpCountProperty ); } set { SetValue( AllYearTotalEmpCountProperty, value ); } }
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
		/// AggregatedGroup uses plain bools, so each month is true or false with no unset state. It
		/// is separate from the bool? IsAggregatedAleGroupMember, and neither is derived from the
		/// other here.
		/// </summary>
		public bool AllYearAggregatedGroup { get { return (bool)GetValue( AllYearAggregatedGroupProperty ); } set { SetValue( AllYearAggregatedGroupProperty, value ); } }
		public bool JanAggregatedGroup { get { return (bool)GetValue( JanAggregatedGroupProperty ); } set { SetValue( JanAggregatedGroupProperty, value ); } }
		public bool FebAggregatedGroup { get { return (bool)GetValue( FebAggregatedGroupProperty ); } set { SetValue( FebAggregatedGroupProperty, value ); } }
		public bool MarAggregatedGroup { get { return (bool)GetValue( MarAggregatedGroupProperty ); } set { SetValue( MarAggregatedGroupProperty, value ); } }
		public bool AprAggregatedGroup { get { return (bool)GetValue( AprAggregatedGroupProperty ); } set { SetValue( AprAggregatedGroupProperty, value ); } }
		public bool MayAggregatedGroup { get { return (bool)GetValue( MayAggregatedGroupProperty ); } set { SetValue( MayAggregatedGroupProperty, value ); } }
		public bool JunAggregatedGroup { get { return (bool)GetValue( JunAggregatedGroupProperty ); } set { SetValue( JunAggregatedGroupProperty, value ); } }
		public bool JulAggregatedGroup { get { return (bool)GetValue( JulAggregatedGroupProperty ); } set { SetValue( JulAggregatedGroupProperty, value ); } }
		public bool AugAggregatedGroup { get { return (bool)GetValue( AugAggregatedGroupProperty ); } set { SetValue( AugAggregatedGroupProperty, value ); } }
		public bool SepAggregatedGroup { get { return (bool)GetValue( SepAggregatedGroupProperty ); } set { SetValue( SepAggregatedGroupProperty, value ); } }
		public bool OctAggregatedGroup { get { return (bool)GetValue( OctAggregatedGroupProperty ); } set { SetValue( OctAggregatedGroupProperty, value ); } }
		public bool NovAggregatedGroup { get { return (bool)GetValue( NovAggregatedGroupProperty ); } set { SetValue( NovAggregatedGroupProperty, value ); } }
		public bool DecAggregatedGroup { get { return (bool)GetValue( DecAggregatedGroupProperty ); } set { SetValue( DecAggregatedGroupProperty, value ); } }
		/// <summary>
		/// SafeHarbor values are free strings per month. The class stores whatever text it is given
		/// and does not limit it to a set of codes.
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
		/// <summary>
		/// Last wrapper. A wrapper added after it needs its registration below and a line each in
		/// Clone and ClearData. Without them a clone keeps its own earlier value for that field,
		/// and ClearData leaves the field unchanged.
		/// </summary>
		public string DecSafeHarbor { get { return (string)GetValue( DecSafeHarborProperty ); } set { SetValue( DecSafeHarborProperty, value ); } }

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
		/// Each registration passes the wrapper's name as a string and typeof(Company) as the
		/// owner; EinProperty follows the same pattern just above. WPF expects the registered
		/// string to match the CLR wrapper's name, so a rename must change both together.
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
		/// The type given here has to agree with the wrapper. WPF's SetValue rejects a value that
		/// does not fit the registered type, so a bool wrapper over a string registration would
		/// fail on its first set.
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
		public static readonly DependencyProperty IsAuthoritativeTransmittalProperty = Entity.RegisterProperty( "IsAuthoritativeTransmittal", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty TotalNumberOfFormsFiledProperty = Entity.RegisterProperty( "TotalNumberOfFormsFiled", typeof( string ), typeof( Company ) );
		/// <summary>
		/// Registered as typeof(bool?) so that the null ClearData assigns is an accepted value.
		/// Under a typeof(bool) registration that assignment would be rejected.
		/// IsSelfInsuredEmployer and AreAllEmployeesIncluded are registered the same way.
		/// </summary>
		public static readonly DependencyProperty IsAggregatedAleGroupMemberProperty = Entity.RegisterProperty( "IsAggregatedAleGroupMember", typeof( bool? ), typeof( Company ) );
		public static readonly DependencyProperty HasCoeQualifyingOfferMethodProperty = Entity.RegisterProperty( "HasCoeQualifyingOfferMethod", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty HasCoeQualifyingOfferMethodTransitionReliefProperty = Entity.RegisterProperty( "HasCoeQualifyingOfferMethodTransitionRelief", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty HasCoeSection4980HTransitionReliefProperty = Entity.RegisterProperty( "HasCoeSection4980HTransitionRelief", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty HasCoe98PctOfferMethodProperty = Entity.RegisterProperty( "HasCoe98PctOfferMethod", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty IsSelfInsuredEmployerProperty = Entity.RegisterProperty( "IsSelfInsuredEmployer", typeof( bool? ), typeof( Company ) );
		public static readonly DependencyProperty AreAllEmployeesIncludedProperty = Entity.RegisterProperty( "AreAllEmployeesIncluded", typeof( bool? ), typeof( Company ) );
		public static readonly DependencyProperty HasForeignAddressesProperty = Entity.RegisterProperty( "HasForeignAddresses", typeof( bool ), typeof( Company ) );
		/// <summary>
		/// The monthly registrations follow the same AllYear, Jan to Dec order as the wrappers,
		/// Clone and ClearData, so a missing month shows up when the four lists are compared.
		/// </summary>
		public static readonly DependencyProperty AllYearMinCovOfferProperty = Entity.RegisterProperty( "AllYearMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty JanMinCovOfferProperty = Entity.RegisterProperty( "JanMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty FebMinCovOfferProperty = Entity.RegisterProperty( "FebMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty MarMinCovOfferProperty = Entity.RegisterProperty( "MarMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty AprMinCovOfferProperty = Entity.RegisterProperty( "AprMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty MayMinCovOfferProperty = Entity.RegisterProperty( "MayMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty JunMinCovOfferProperty = Entity.RegisterProperty( "JunMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty JulMinCovOfferProperty = Entity.RegisterProperty( "JulMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty AugMinCovOfferProperty = Entity.RegisterProperty( "AugMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty SepMinCovOfferProperty = Entity.RegisterProperty( "SepMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty OctMinCovOfferProperty = Entity.RegisterProperty( "OctMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty NovMinCovOfferProperty = Entity.RegisterProperty( "NovMinCovOffer", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty DecMinCovOfferProperty = Entity.RegisterProperty( "DecMinCovOffer", typeof( bool ), typeof( Company ) );
		/// <summary>
		/// Count registrations use typeof(string), matching their wrappers. Moving a count to a
		/// numeric type means changing the wrapper, the registration and its "" reset in ClearData
		/// together, since "" would not fit a numeric registration.
		/// </summary>
		public static readonly DependencyProperty AllYearFullTimeEmpCountProperty = Entity.RegisterProperty( "AllYearFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JanFullTimeEmpCountProperty = Entity.RegisterProperty( "JanFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty FebFullTimeEmpCountProperty = Entity.RegisterProperty( "FebFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty MarFullTimeEmpCountProperty = Entity.RegisterProperty( "MarFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AprFullTimeEmpCountProperty = Entity.RegisterProperty( "AprFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty MayFullTimeEmpCountProperty = Entity.RegisterProperty( "MayFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JunFullTimeEmpCountProperty = Entity.RegisterProperty( "JunFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JulFullTimeEmpCountProperty = Entity.RegisterProperty( "JulFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AugFullTimeEmpCountProperty = Entity.RegisterProperty( "AugFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty SepFullTimeEmpCountProperty = Entity.RegisterProperty( "SepFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OctFullTimeEmpCountProperty = Entity.RegisterProperty( "OctFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty NovFullTimeEmpCountProperty = Entity.RegisterProperty( "NovFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DecFullTimeEmpCountProperty = Entity.RegisterProperty( "DecFullTimeEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AllYearTotalEmpCountProperty = Entity.RegisterProperty( "AllYearTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JanTotalEmpCountProperty = Entity.RegisterProperty( "JanTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty FebTotalEmpCountProperty = Entity.RegisterProperty( "FebTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty MarTotalEmpCountProperty = Entity.RegisterProperty( "MarTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AprTotalEmpCountProperty = Entity.RegisterProperty( "AprTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty MayTotalEmpCountProperty = Entity.RegisterProperty( "MayTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JunTotalEmpCountProperty = Entity.RegisterProperty( "JunTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JulTotalEmpCountProperty = Entity.RegisterProperty( "JulTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AugTotalEmpCountProperty = Entity.RegisterProperty( "AugTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty SepTotalEmpCountProperty = Entity.RegisterProperty( "SepTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OctTotalEmpCountProperty = Entity.RegisterProperty( "OctTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty NovTotalEmpCountProperty = Entity.RegisterProperty( "NovTotalEmpCount", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty DecTotalEmpCountProperty = Entity.RegisterProperty( "DecTotalEmpCount", typeof( string ), typeof( Company ) );
		/// <summary>
		/// AggregatedGroup months register as bool, matching the plain bool wrappers and the false
		/// that ClearData assigns.
		/// </summary>
		public static readonly DependencyProperty AllYearAggregatedGroupProperty = Entity.RegisterProperty( "AllYearAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty JanAggregatedGroupProperty = Entity.RegisterProperty( "JanAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty FebAggregatedGroupProperty = Entity.RegisterProperty( "FebAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty MarAggregatedGroupProperty = Entity.RegisterProperty( "MarAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty AprAggregatedGroupProperty = Entity.RegisterProperty( "AprAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty MayAggregatedGroupProperty = Entity.RegisterProperty( "MayAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty JunAggregatedGroupProperty = Entity.RegisterProperty( "JunAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty JulAggregatedGroupProperty = Entity.RegisterProperty( "JulAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty AugAggregatedGroupProperty = Entity.RegisterProperty( "AugAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty SepAggregatedGroupProperty = Entity.RegisterProperty( "SepAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty OctAggregatedGroupProperty = Entity.RegisterProperty( "OctAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty NovAggregatedGroupProperty = Entity.RegisterProperty( "NovAggregatedGroup", typeof( bool ), typeof( Company ) );
		public static readonly DependencyProperty DecAggregatedGroupProperty = Entity.RegisterProperty( "DecAggregatedGroup", typeof( bool ), typeof( Company ) );
		/// <summary>
		/// SafeHarbor months register as string, in line with the free-text wrappers and the ""
		/// reset.
		/// </summary>
		public static readonly DependencyProperty AllYearSafeHarborProperty = Entity.RegisterProperty( "AllYearSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JanSafeHarborProperty = Entity.RegisterProperty( "JanSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty FebSafeHarborProperty = Entity.RegisterProperty( "FebSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty MarSafeHarborProperty = Entity.RegisterProperty( "MarSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AprSafeHarborProperty = Entity.RegisterProperty( "AprSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty MaySafeHarborProperty = Entity.RegisterProperty( "MaySafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JunSafeHarborProperty = Entity.RegisterProperty( "JunSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty JulSafeHarborProperty = Entity.RegisterProperty( "JulSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty AugSafeHarborProperty = Entity.RegisterProperty( "AugSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty SepSafeHarborProperty = Entity.RegisterProperty( "SepSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty OctSafeHarborProperty = Entity.RegisterProperty( "OctSafeHarbor", typeof( string ), typeof( Company ) );
		public static readonly DependencyProperty NovSafeHarborProperty = Entity.RegisterProperty( "NovSafeHarbor", typeof( string ), typeof( Company ) );
		/// <summary>
		/// Static readonly fields are initialized before the first Company is constructed. Every
		/// registration therefore exists by the time the constructor's ClearData starts setting
		/// values.
		/// </summary>
		public static readonly DependencyProperty DecSafeHarborProperty = Entity.RegisterProperty( "DecSafeHarbor", typeof( string ), typeof( Company ) );
		/// <summary>
		/// Return this record's unique id in its collection.
		/// </summary>
		public override string VisualId { get { return Ein; } }
		/// <summary>
		/// Copies the data (and the EntityId) of the original into this object.
		/// </summary>
		public override void Clone( Entity original ) {
			// The cast throws InvalidCastException if original is not this Company type or a
			// subclass. A null original passes the cast and then fails on the next line with a
			// NullReferenceException.
			var o = (Company)original;
			// EntityId is copied along with the data, so after Clone both objects carry the same
			// id and a lookup by EntityId cannot tell them apart.
			EntityId = o.EntityId;
			// Copying Ein also gives this object the same VisualId as the original. The two share
			// string references, but strings are immutable, so a later set on either object leaves
			// the other unchanged.
			Ein = o.Ein;
			// Clone leaves IgnoreOnChange at its current value, unlike ClearData. These
			// assignments therefore take whatever change handling that flag would otherwise
			// suppress.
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
			IsAuthoritativeTransmittal = o.IsAuthoritativeTransmittal;
			TotalNumberOfFormsFiled = o.TotalNumberOfFormsFiled;
			// The bool? values are copied as they are, so an original's null stays null rather
			// than becoming false.
			IsAggregatedAleGroupMember = o.IsAggregatedAleGroupMember;
			HasCoeQualifyingOfferMethod = o.HasCoeQualifyingOfferMethod;
			HasCoeQualifyingOfferMethodTransitionRelief = o.HasCoeQualifyingOfferMethodTransitionRelief;
			HasCoeSection4980HTransitionRelief = o.HasCoeSection4980HTransitionRelief;
			HasCoe98PctOfferMethod = o.HasCoe98PctOfferMethod;
			IsSelfInsuredEmployer = o.IsSelfInsuredEmployer;
			AreAllEmployeesIncluded = o.AreAllEmployeesIncluded;
			HasForeignAddresses = o.HasForeignAddresses;
			// The month groups are copied field by field in AllYear, Jan to Dec order. Nothing is
			// recomputed, so the clone matches the original month by month.
			AllYearMinCovOffer = o.AllYearMinCovOffer;
			JanMinCovOffer = o.JanMinCovOffer;
			FebMinCovOffer = o.FebMinCovOffer;
			MarMinCovOffer = o.MarMinCovOffer;
			AprMinCovOffer = o.AprMinCovOffer;
			MayMinCovOffer = o.MayMinCovOffer;
			JunMinCovOffer = o.JunMinCovOffer;
			JulMinCovOffer = o.JulMinCovOffer;
			AugMinCovOffer = o.AugMinCovOffer;
			SepMinCovOffer = o.SepMinCovOffer;
			OctMinCovOffer = o.OctMinCovOffer;
			NovMinCovOffer = o.NovMinCovOffer;
			DecMinCovOffer = o.DecMinCovOffer;
			// Counts are copied as text, so a "" count stays "" and is not turned into zero.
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
			// AggregatedGroup bools copy straight across, with the AllYear value and each month
			// kept separate as in the wrappers.
			AllYearAggregatedGroup = o.AllYearAggregatedGroup;
			JanAggregatedGroup = o.JanAggregatedGroup;
			FebAggregatedGroup = o.FebAggregatedGroup;
			MarAggregatedGroup = o.MarAggregatedGroup;
			AprAggregatedGroup = o.AprAggregatedGroup;
			MayAggregatedGroup = o.MayAggregatedGroup;
			JunAggregatedGroup = o.JunAggregatedGroup;
			JulAggregatedGroup = o.JulAggregatedGroup;
			AugAggregatedGroup = o.AugAggregatedGroup;
			SepAggregatedGroup = o.SepAggregatedGroup;
			OctAggregatedGroup = o.OctAggregatedGroup;
			NovAggregatedGroup = o.NovAggregatedGroup;
			DecAggregatedGroup = o.DecAggregatedGroup;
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
			// After this last copy the two objects hold equal values for every field this class
			// declares. Fields of the prototype are not assigned by this override.
			DecSafeHarbor = o.DecSafeHarbor;
		}
		/// <summary>
		/// Resets all values to their defaults without raising changes.
		/// </summary>
		public override void ClearData() {
			// IgnoreOnChange goes true before the first reset and back to false only after the
			// last one, so every assignment in between runs with the flag set. A reset line for a
			// new field belongs inside this bracket.
			IgnoreOnChange = true;
			// Resetting Ein to "" also makes VisualId "", so a cleared record no longer shows its
			// former id.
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
			// Plain bools reset to false, which gives the unboxing casts in their getters a bool
			// to read.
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
			IsAuthoritativeTransmittal = false;
			TotalNumberOfFormsFiled = "";
			// The three bool? fields reset to null, not false. That value fits their typeof(bool?)
			// registrations, and their wrappers then read null.
			IsAggregatedAleGroupMember = null;
			HasCoeQualifyingOfferMethod = false;
			HasCoeQualifyingOfferMethodTransitionRelief = false;
			HasCoeSection4980HTransitionRelief = false;
			HasCoe98PctOfferMethod = false;
			IsSelfInsuredEmployer = null;
			AreAllEmployeesIncluded = null;
			HasForeignAddresses = false;
			// MinCovOffer resets to false for AllYear and each month alike, so a cleared Company
			// reads false throughout the group.
			AllYearMinCovOffer = false;
			JanMinCovOffer = false;
			FebMinCovOffer = false;
			MarMinCovOffer = false;
			AprMinCovOffer = false;
			MayMinCovOffer = false;
			JunMinCovOffer = false;
			JulMinCovOffer = false;
			AugMinCovOffer = false;
			SepMinCovOffer = false;
			OctMinCovOffer = false;
			NovMinCovOffer = false;
			DecMinCovOffer = false;
			// Counts reset to "" rather than "0", which keeps an unentered count apart from a
			// count of zero.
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
			// AggregatedGroup resets to false for AllYear and all twelve months.
			AllYearAggregatedGroup = false;
			JanAggregatedGroup = false;
			FebAggregatedGroup = false;
			MarAggregatedGroup = false;
			AprAggregatedGroup = false;
			MayAggregatedGroup = false;
			JunAggregatedGroup = false;
			JulAggregatedGroup = false;
			AugAggregatedGroup = false;
			SepAggregatedGroup = false;
			OctAggregatedGroup = false;
			NovAggregatedGroup = false;
			DecAggregatedGroup = false;
			// SafeHarbor resets to "" for AllYear and every month, the same empty text the other
			// string fields get.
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
			// Lowering the flag after the last reset puts later sets back on the normal change
			// path. A new Company therefore reaches its caller with IgnoreOnChange false.
			IgnoreOnChange = false;
		}
	}
}
