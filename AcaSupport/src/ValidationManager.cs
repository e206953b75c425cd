using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Text = AcaSupport.AcaSupportConstants.Text;
using ListIds = AcaSupport.AcaSupportConstants.ListIds;
using PropTags = AcaSupport.AcaSupportConstants.PropTags;

namespace AcaSupport {
	/// <summary>
	/// Checks the records against the form's rules. Each Validate* call replaces the record's
	/// PropertyValidationErrors (and its entries in AggregatedSummaryValidationErrors) with what it
	/// finds now. A record that is deleted from the filing has no errors. Validating all of a
	/// company's ALE members or an employee's covered individuals also drops the entries of those
	/// that are no longer there.
	/// </summary>
	public class ValidationManager {
		public static ValidationManager Instance { get; } = new ValidationManager();

		/// <summary>Company: counts are whole numbers; an aggregated ALE group member lists its other members, and they have no errors (these two errors have no PropertyName).</summary>
		public void ValidateCompanyData( Prototypes.Company company ) {
			var errors = new Errors( company, "Company" );
			foreach ( var name in monthly( company, "FullTimeEmpCount" ).Concat( monthly( company, "TotalEmpCount" ) ).Concat( new[] { "TotalNumberOfFormsFiled" } ) )
				errors.CheckFormat( name, IsWholeNumber, Text.BadNumber, Text.BadNumberHover );
			if ( company.Get<bool>( "IsAggregatedAleGroupMember" ) && !company.AleMembers.Any( isFiled ) )
				errors.Add( "", Text.NoAleMembers, Text.NoAleMembers );
			if ( company.AleMembers.Any( a => a.PropertyValidationErrors.Any() ) )
				errors.Add( "", Text.AleMemberErrors, Text.AleMemberErrors );
			errors.Store();
		}

		public void ValidateAllAleMembers( Prototypes.Company company ) {
			foreach ( var member in company.AleMembers )
				ValidateAleMemberData( company, member );
			dropErrorsOfRemoved( "AleMember", company.AleMembers );
		}

		/// <summary>ALE member: name and EIN are required, the EIN is well formed and no other member has it, the count is a whole number.</summary>
		public void ValidateAleMemberData( Prototypes.Company company, Prototypes.AleMember member ) {
			var errors = new Errors( member, "AleMember" );
			errors.CheckRequired( "CompanyName" );
			if ( errors.CheckRequired( "Ein" ) && errors.CheckFormat( "Ein", IsEin, Text.BadEin, Text.BadEinHover ) ) {
				var ein = Digits( member.Get<string>( "Ein" ) );
				if ( company.AleMembers.Any( a => a != member && isFiled( a ) && Digits( a.Get<string>( "Ein" ) ) == ein ) )
					errors.Add( "Ein", string.Format( Text.DuplicateEin, "EIN" ), Text.DuplicateEinHover );
			}
			errors.CheckFormat( "EmpCount", IsWholeNumber, Text.BadNumber, Text.BadNumberHover );
			errors.Store();
		}

		/// <summary>
		/// State info: the state is a destination state of the year and its counts are whole
		/// numbers. The errors name the fields as the state page does ("JanTotalEmpCountStateNJ").
		/// </summary>
		public void ValidateStateAleMemberInfoData( Prototypes.Company company, Prototypes.StateAleMemberInfo info ) {
			if ( info == null )
				return;
			var code = info.Get<string>( "StateCode" ) ?? "";
			var errors = new Errors( info, "StateAleMemberInfo", name => string.Format( PropTags.StateTagFormat, name, code ) );
			errors.CheckList( "StateCode", ListManager.Instance, ListIds.DestinationStates );
			foreach ( var name in monthly( info, "FullTimeEmpCount" ).Concat( monthly( info, "TotalEmpCount" ) ) )
				errors.CheckFormat( name, IsWholeNumber, Text.BadNumber, Text.BadNumberHover );
			errors.Store();
		}

		public void ValidateAllEmployees( Prototypes.Company company ) {
			foreach ( var employee in company.Employees ) {
				foreach ( var ci in employee.CoveredIndividuals )
					ValidateCoveredIndividualData( company, employee, ci );
				ValidateEmployeeData( company, employee );
			}
			dropErrorsOfRemoved( "CoveredIndividual", company.Employees.SelectMany( e => e.CoveredIndividuals ) );
		}

		/// <summary>
		/// Employee: name and SSN are required; SSN, birth date, ZIP code, amounts and codes are well
		/// formed (codes from the year's and the global lists); a self-insured employee has covered
		/// individuals, and they have no errors (these two errors have no PropertyName).
		/// </summary>
		public void ValidateEmployeeData( Prototypes.Company company, Prototypes.Employee employee ) {
			findEmployeeErrors( employee ).Store();
		}

		/// <summary>Validates the employee but replaces only the errors of one field; notifies that field's display if asked.</summary>
		public void ValidateSpecificEmployeeData( string propertyName, Prototypes.Company company, Prototypes.Employee employee, bool shouldNotifyPropertyChangedForValidation ) {
			findEmployeeErrors( employee ).Store( propertyName );
			if ( shouldNotifyPropertyChangedForValidation )
				employee.FireForcePropertyChanged( propertyName, employee.Get( propertyName ) );
		}

		public void ValidateAllCoveredIndividuals( Prototypes.Company company, Prototypes.Employee employee ) {
			foreach ( var ci in employee.CoveredIndividuals )
				ValidateCoveredIndividualData( company, employee, ci );
			dropErrorsOfRemoved( "CoveredIndividual", company.Employees.Append( employee ).SelectMany( e => e.CoveredIndividuals ) );
		}

		/// <summary>Covered individual: name required, SSN or birth date required and well formed.</summary>
		public void ValidateCoveredIndividualData( Prototypes.Company company, Prototypes.Employee employee, Prototypes.CoveredIndividual ci ) {
			var errors = new Errors( ci, "CoveredIndividual" );
			errors.CheckRequired( "FirstName" );
			errors.CheckRequired( "LastName" );
			if ( ci.Has( "Ssn" ) && ci.Has( "Dob" ) && string.IsNullOrWhiteSpace( ci.Get<string>( "Ssn" ) ) && string.IsNullOrWhiteSpace( ci.Get<string>( "Dob" ) ) )
				errors.Add( "Ssn", Text.NoSsnOrDob, Text.RequiredHover );
			errors.CheckFormat( "Ssn", IsSsn, Text.BadSsn, Text.BadSsnHover );
			errors.CheckFormat( "Dob", IsDate, Text.BadDate, Text.BadDateHover );
			errors.Store();
		}

		/// <summary>Drops the record's entries from AggregatedSummaryValidationErrors.</summary>
		public void RemoveEntitySummaryErrors( string entityId ) {
			AggregatedSummaryValidationErrors.Instance.RemoveAll( e => e.EntityId == entityId );
		}

		/// <summary>Drops the summary entries of records of that kind that are not among records (removed since they were validated).</summary>
		static void dropErrorsOfRemoved( string entityName, IEnumerable<Entity> records ) {
			var ids = new HashSet<string>( records.Select( r => r.EntityId ) );
			AggregatedSummaryValidationErrors.Instance.RemoveAll( e => e.EntityName == entityName && !ids.Contains( e.EntityId ) );
		}

		Errors findEmployeeErrors( Prototypes.Employee employee ) {
			var errors = new Errors( employee, "Employee" );
			errors.CheckRequired( "FirstName" );
			errors.CheckRequired( "LastName" );
			if ( errors.CheckRequired( "Ssn" ) )
				errors.CheckFormat( "Ssn", IsSsn, Text.BadSsn, Text.BadSsnHover );
			errors.CheckFormat( "Dob", IsDate, Text.BadDate, Text.BadDateHover );
			var country = employee.Get<string>( "CountryCode" ) ?? "";
			bool domestic = AcaSupportConstants.Codes.DomesticCountryCodes.Contains( country );
			if ( !domestic )
				errors.CheckList( "CountryCode", GlobalListManager.Instance, ListIds.CountryCodes );
			if ( domestic ) {
				errors.CheckList( "State", GlobalListManager.Instance, ListIds.States );
				errors.CheckFormat( "ZipCode", IsZip, Text.BadZip, Text.BadZipHover );
			}
			foreach ( var name in monthly( employee, "EmpShare" ) )
				errors.CheckFormat( name, IsAmount, Text.BadAmount, Text.BadNumberHover );
			foreach ( var name in monthly( employee, "Offer" ) )
				errors.CheckList( name, ListManager.Instance, ListIds.OfferOfCoverageCodes );
			foreach ( var name in monthly( employee, "SafeHarbor" ) )
				errors.CheckList( name, GlobalListManager.Instance, ListIds.EmployeeSafeHarborCodes );
			errors.CheckList( "PolicyOriginCode", ListManager.Instance, ListIds.PolicyOriginCodes );
			errors.CheckList( "DestinationState", ListManager.Instance, ListIds.DestinationStates );
			var covered = employee.CoveredIndividuals.Where( isFiled ).ToList();
			if ( employee.Get<bool>( "IsEmployerSponsoredSelfInsured" ) && covered.Count == 0 )
				errors.Add( "", Text.NoCoveredIndividuals, Text.NoCoveredIndividuals );
			if ( covered.Any( ci => ci.PropertyValidationErrors.Any() ) )
				errors.Add( "", Text.CoveredIndividualErrors, Text.CoveredIndividualErrors );
			return errors;
		}

		/// <summary>
		/// The wizard step (ProcessStep.StepIndex) where the field is edited, from which on its error
		/// shows and blocks Next. 1095-C: company 0, contact 1, covered individuals 2, electronic
		/// delivery 3, offer and coverage 4; 1095-B (no company step): contact 0, policy origin 1,
		/// covered individuals 2, electronic delivery 3. An employee's errors without a field are
		/// those of its covered individuals.
		/// </summary>
		internal static int StepIndexOf( bool isFormB, string entityName, string property ) {
			if ( entityName != "Employee" && entityName != "CoveredIndividual" )
				return 0;
			if ( entityName == "CoveredIndividual" || property == "" || property == "IsEmployerSponsoredSelfInsured" )
				return 2;
			if ( property == "EmailAddress" || property.Contains( "ElectronicDelivery" ) )
				return 3;
			if ( property == "PolicyOriginCode" || property.StartsWith( "CoverageProvider" ) )
				return 1;
			if ( new[] { "EmpShare", "Offer", "SafeHarbor" }.Any( property.EndsWith ) )
				return 4;
			return isFormB ? 0 : 1;
		}

		/// <summary>The all-year and monthly fields "{AllYear|Jan..Dec}{suffix}" the entity has.</summary>
		static IEnumerable<string> monthly( Entity entity, string suffix ) {
			return PropTags.MonthPrefixes.Select( m => m + suffix ).Where( entity.Has );
		}

		static bool isFiled( Entity entity ) {
			return entity.AcdStatus != AcdStatus.Deleted && entity.AcdStatus != AcdStatus.ToBeRemoved;
		}

		/// <summary>The digits of the text (an SSN or EIN without its separators); "" for null.</summary>
		internal static string Digits( string text ) {
			return new string( (text ?? "").Where( char.IsDigit ).ToArray() );
		}

		/// <summary>123-45-6789 or 123456789, not all zeros.</summary>
		internal static bool IsSsn( string text ) {
			return Regex.IsMatch( text.Trim(), @"^\d{3}-?\d{2}-?\d{4}$" ) && Digits( text ).Any( c => c != '0' );
		}

		/// <summary>12-3456789 or 123456789, not all zeros.</summary>
		internal static bool IsEin( string text ) {
			return Regex.IsMatch( text.Trim(), @"^\d{2}-?\d{7}$" ) && Digits( text ).Any( c => c != '0' );
		}

		internal static bool IsWholeNumber( string text ) {
			return Regex.IsMatch( text.Trim(), @"^\d+$" );
		}

		/// <summary>A non-negative amount with at most two decimals; "$" and thousands separators allowed.</summary>
		internal static bool IsAmount( string text ) {
			return Regex.IsMatch( text.Trim(), @"^\$?(\d{1,3}(,\d{3})*|\d+)(\.\d{1,2})?$" );
		}

		/// <summary>MM/DD/YYYY (or M/D/YYYY) and a real date.</summary>
		internal static bool IsDate( string text ) {
			DateTime date;
			return DateTime.TryParseExact( text.Trim(), new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date );
		}

		/// <summary>12345, 12345-6789 or 123456789.</summary>
		internal static bool IsZip( string text ) {
			return Regex.IsMatch( text.Trim(), @"^\d{5}(-?\d{4})?$" );
		}

		/// <summary>The errors found on one record, stored when complete.</summary>
		class Errors {
			readonly Entity m_entity;
			readonly string m_entityName;
			readonly Func<string, string> m_propertyName;
			readonly List<EntityValidationError> m_errors = new List<EntityValidationError>();

			public Errors( Entity entity, string entityName, Func<string, string> propertyName = null ) {
				m_entity = entity;
				m_entityName = entityName;
				m_propertyName = propertyName ?? (name => name);
			}

			public void Add( string property, string description, string hoverText ) {
				m_errors.Add( new EntityValidationError {
					EntityId = m_entity.EntityId,
					EntityName = m_entityName,
					PropertyName = property == "" ? "" : m_propertyName( property ),
					Description = description,
					HoverText = hoverText,
					StepIndex = StepIndexOf( m_entity.GetType().Namespace.StartsWith( "AcaSupport.F1095B" ), m_entityName, property ),
				} );
			}

			/// <summary>False when the field is there and empty (the error is added).</summary>
			public bool CheckRequired( string property ) {
				if ( !m_entity.Has( property ) || !string.IsNullOrWhiteSpace( m_entity.Get<string>( property ) ) )
					return true;
				Add( property, string.Format( Text.Required, label( property ) ), Text.RequiredHover );
				return false;
			}

			/// <summary>False when the field has a value that is not well formed (the error is added).</summary>
			public bool CheckFormat( string property, Func<string, bool> isValid, string description, string hoverText ) {
				var value = m_entity.Has( property ) ? m_entity.Get<string>( property ) : null;
				if ( string.IsNullOrWhiteSpace( value ) || isValid( value ) )
					return true;
				Add( property, string.Format( description, label( property ) ), hoverText );
				return false;
			}

			/// <summary>Each code of the field (a comma list for DestinationState) is in the list, when the list exists.</summary>
			public void CheckList( string property, ListManager manager, string listId ) {
				ObservableCollection<string> list;
				var value = m_entity.Has( property ) ? m_entity.Get<string>( property ) : null;
				if ( string.IsNullOrWhiteSpace( value ) || manager.Lists == null || !manager.Lists.TryGetValue( listId, out list ) )
					return;
				var bad = value.Split( ',' ).Select( v => v.Trim() ).FirstOrDefault( v => v.Length > 0 && !list.Contains( v ) );
				if ( bad != null )
					Add( property, string.Format( Text.NotInList, label( property ), bad ), Text.NotInListHover );
			}

			/// <summary>Replaces the record's errors (only those of onlyProperty, when given) with the ones found.</summary>
			public void Store( string onlyProperty = null ) {
				Func<EntityValidationError, bool> inScope = e => onlyProperty == null || e.PropertyName == onlyProperty;
				var found = isFiled( m_entity ) ? m_errors.Where( inScope ).ToList() : new List<EntityValidationError>();
				var target = m_entity.PropertyValidationErrors;
				foreach ( var old in target.Where( inScope ).ToList() )
					target.Remove( old );
				foreach ( var e in found )
					target.Add( e );
				AggregatedSummaryValidationErrors.Instance.RemoveAll( e => e.EntityId == m_entity.EntityId && inScope( e ) );
				foreach ( var e in found )
					AggregatedSummaryValidationErrors.Instance.Add( e );
			}

			/// <summary>"FirstName" -> "First name", "Ssn" -> "SSN".</summary>
			static string label( string property ) {
				switch ( property ) {
					case "Ssn": return "SSN";
					case "Ein": return "EIN";
					case "Dob": return "Date of birth";
				}
				var words = Regex.Replace( property, "(?<=[a-z0-9])(?=[A-Z])", " " ).ToLowerInvariant();
				return char.ToUpperInvariant( words[ 0 ] ) + words.Substring( 1 );
			}
		}
	}
}
