/*
 * Models an other coverage provider as a set of string dependency properties, and builds a list of
 * providers from data kept on a company and its employees. GetUniqueCoverageProviders reads the
 * company's Ocp* fields first and then each employee's, by property-name strings, and hands each
 * source to add, which copies the values into a new provider. Providers are told apart only by the
 * id that MakeOcpId builds from EIN and company name. The first provider with a given id is kept
 * and later ones are dropped, whatever their address or phone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AcaSupport.F1095B {
	/// <summary>
	/// A provider of coverage other than the filer (1095-B Part III, "other coverage provider").
	/// The employees carry a copy of their provider's data in their Ocp* fields.
	/// </summary>
	public class CoverageProvider:Entity {
		/// <summary>
		/// Each wrapper stores its value in the dependency property of the same name declared
		/// below; add sets all thirteen of them from a source entity's Ocp* fields.
		/// </summary>
		public string Ein { get { return (string)GetValue( EinProperty ); } set { SetValue( EinProperty, value ); } }
		public string CompanyName { get { return (string)GetValue( CompanyNameProperty ); } set { SetValue( CompanyNameProperty, value ); } }
		public string AdditionalCompanyName { get { return (string)GetValue( AdditionalCompanyNameProperty ); } set { SetValue( AdditionalCompanyNameProperty, value ); } }
		public string Address1 { get { return (string)GetValue( Address1Property ); } set { SetValue( Address1Property, value ); } }
		public string Address2 { get { return (string)GetValue( Address2Property ); } set { SetValue( Address2Property, value ); } }
		public string City { get { return (string)GetValue( CityProperty ); } set { SetValue( CityProperty, value ); } }
		public string State { get { return (string)GetValue( StateProperty ); } set { SetValue( StateProperty, value ); } }
		public string ZipCode { get { return (string)GetValue( ZipCodeProperty ); } set { SetValue( ZipCodeProperty, value ); } }
		public string CountryCode { get { return (string)GetValue( CountryCodeProperty ); } set { SetValue( CountryCodeProperty, value ); } }
		public string ForeignState { get { return (string)GetValue( ForeignStateProperty ); } set { SetValue( ForeignStateProperty, value ); } }
		public string ForeignZip { get { return (string)GetValue( ForeignZipProperty ); } set { SetValue( ForeignZipProperty, value ); } }
		public string ContactPhone { get { return (string)GetValue( ContactPhoneProperty ); } set { SetValue( ContactPhoneProperty, value ); } }
		public string ContactPhoneExt { get { return (string)GetValue( ContactPhoneExtProperty ); } set { SetValue( ContactPhoneExtProperty, value ); } }

		/// <summary>Identifies this provider while it is edited; copies made with Clone share it.</summary>
		public string InternalId { get { return EntityId; } }

		/// <summary>
		/// Runs before the object initializer in add, so the values add assigns come after this
		/// clearing and are kept.
		/// </summary>
		public CoverageProvider() {
			ClearData();
		}

		// Dependency properties
		public static readonly DependencyProperty EinProperty = Entity.RegisterProperty( "Ein", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty CompanyNameProperty = Entity.RegisterProperty( "CompanyName", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty AdditionalCompanyNameProperty = Entity.RegisterProperty( "AdditionalCompanyName", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty Address1Property = Entity.RegisterProperty( "Address1", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty Address2Property = Entity.RegisterProperty( "Address2", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty CityProperty = Entity.RegisterProperty( "City", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty StateProperty = Entity.RegisterProperty( "State", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty ZipCodeProperty = Entity.RegisterProperty( "ZipCode", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty CountryCodeProperty = Entity.RegisterProperty( "CountryCode", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty ForeignStateProperty = Entity.RegisterProperty( "ForeignState", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty ForeignZipProperty = Entity.RegisterProperty( "ForeignZip", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty ContactPhoneProperty = Entity.RegisterProperty( "ContactPhone", typeof( string ), typeof( CoverageProvider ) );
		public static readonly DependencyProperty ContactPhoneExtProperty = Entity.RegisterProperty( "ContactPhoneExt", typeof( string ), typeof( CoverageProvider ) );

		/// <summary>
		/// The shown id is the OcpId, so two providers with the same EIN and name look alike even
		/// if their other fields differ.
		/// </summary>
		public override string VisualId { get { return GetOcpId(); } }

		/// <summary>The id an employee's OcpId holds for this provider: its EIN and name.</summary>
		public string GetOcpId() {
			return MakeOcpId( Ein, CompanyName );
		}

		/// <summary>
		/// Nulls become empty strings, each part is trimmed, the parts are joined with one space,
		/// and the result is trimmed again. Example: ein " 12-3456789 " and name "Valley Health"
		/// give "12-3456789 Valley Health". Ein "12-3456789" with a null name gives "12-3456789",
		/// with no trailing space. Both empty give "".
		/// </summary>
		internal static string MakeOcpId( string ein, string companyName ) {
			return ((ein ?? "").Trim() + " " + (companyName ?? "").Trim()).Trim();
		}

		/// <summary>
		/// The providers named by the company (when it is an other coverage provider itself) and by
		/// its employees' Ocp* fields, one per OcpId.
		/// </summary>
		public static List<CoverageProvider> GetUniqueCoverageProviders( Prototypes.Company company ) {
			var providers = new List<CoverageProvider>();
			// The company is looked at first, so when its OcpId equals an employee's, the
			// company's data is what is kept. The company's Ocp* fields have other names
			// (OcpAddressLine1, OcpZip, OcpTradeName) than an employee's, which is why add takes
			// those names as arguments.
			if ( company.Has( "OcpEin" ) )
				add( providers, company, "OcpAddressLine1", "OcpAddressLine2", "OcpZip", "OcpTradeName" );
			// Employees are visited in collection order; among employees with the same OcpId, the
			// earliest one supplies the provider's address and phone.
			foreach ( var employee in company.Employees.Where( e => e.Has( "OcpEin" ) ) )
				add( providers, employee, "OcpAddress1", "OcpAddress2", "OcpZipCode", "OcpAdditionalCompanyName" );
			return providers;
		}

		static void add( List<CoverageProvider> providers, Entity source, string address1, string address2, string zip, string additionalName ) {
			// An empty or null OcpEin means the source names no provider, so nothing is added even
			// when other Ocp* fields hold text.
			var ein = source.Get<string>( "OcpEin" );
			if ( string.IsNullOrEmpty( ein ) )
				return;
			var provider = new CoverageProvider {
				Ein = ein,
				CompanyName = source.Get<string>( "OcpCompanyName" ),
				AdditionalCompanyName = source.Get<string>( additionalName ),
				Address1 = source.Get<string>( address1 ),
				Address2 = source.Get<string>( address2 ),
				City = source.Get<string>( "OcpCity" ),
				State = source.Get<string>( "OcpState" ),
				ZipCode = source.Get<string>( zip ),
				CountryCode = source.Get<string>( "OcpCountryCode" ),
				ForeignState = source.Get<string>( "OcpForeignState" ),
				ForeignZip = source.Get<string>( "OcpForeignZip" ),
				ContactPhone = source.Get<string>( "OcpContactPhone" ),
				ContactPhoneExt = source.Get<string>( "OcpContactPhoneExt" ),
			};
			// The comparison is ordinal and case-sensitive, so "Valley Health" and "VALLEY HEALTH"
			// under one EIN make two providers.
			if ( !providers.Any( p => p.GetOcpId() == provider.GetOcpId() ) )
				providers.Add( provider );
		}
	}
}
