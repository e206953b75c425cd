using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AcaSupport {
	/// <summary>
	/// Turns an AUF import file (format: see AufFile) into a company with its employees, their
	/// coverage and covered individuals, for the run-as year (EntityDefManager.RunAsYear). The form
	/// is the one of the importer's namespace (AcaSupport.F1095C.AufImporter imports 1095-C data);
	/// the records are made of that form's and year's entity classes
	/// (AcaSupport.F1095{B|C}.Y{year}.Company, Employee, CoveredIndividual, StateAleMemberInfo).
	/// </summary>
	public abstract class AufImporterBase {
		static readonly string[] s_dateFormats = { "MM/dd/yyyy", "M/d/yyyy", "yyyyMMdd", "yyyy-MM-dd", "MM-dd-yyyy", "M-d-yyyy", "MMddyyyy" };

		/// <summary>"B" or "C": the form whose entity classes are made.</summary>
		protected virtual string FormLetter {
			get {
				var ns = GetType().Namespace;
				return ns.Substring( ns.LastIndexOf( "F1095", StringComparison.Ordinal ) + 5, 1 );
			}
		}

		/// <summary>Reads the AUF file at path and imports it (see the other Import).</summary>
		public AcaDoc Import( string path, string vendorCode ) {
			Logger.Log( "Importing AUF file \"{0}\" (vendor {1}, run as {2})...", path, vendorCode, EntityDefManager.RunAsYear );
			return Import( AufFile.Load( path ), vendorCode );
		}

		/// <summary>
		/// Imports the file: PreprocessAufLines, then the company, employees, coverage and covered
		/// individuals are made, then PostProcessEmployees, PostProcessDestionationStates and
		/// FinalizeImport run. Returns the new document.
		/// </summary>
		public AcaDoc Import( AufFile file, string vendorCode ) {
			PreprocessAufLines( file.LineFields, vendorCode );
			var company = (Prototypes.Company)create( "Company" );
			Prototypes.Employee employee = null;
			foreach ( var line in file.LineFields ) {
				var values = file.GetFieldValues( line );
				switch ( line[ 0 ] ) {
					case "CMP":
						foreach ( var value in values )
							if ( !setValue( company, value ) )
								setStateValue( company, value );
						break;
					case "EMP":
						employee = (Prototypes.Employee)create( "Employee" );
						company.Employees.Add( employee );
						setValues( employee, values );
						break;
					case "ECV":
						setValues( requireEmployee( employee, line ), values );
						break;
					case "ECI":
						var ci = (Prototypes.CoveredIndividual)create( "CoveredIndividual" );
						requireEmployee( employee, line ).CoveredIndividuals.Add( ci );
						setValues( ci, values );
						break;
				}
			}
			PostProcessEmployees( vendorCode, company );
			PostProcessDestionationStates( company );
			FinalizeImport( company );
			Logger.Log( "Imported {0} employees.", company.Employees.Count );
			return new AcaDoc { Company = company, AufVersion = file.AufVersion };
		}

		/// <summary>Vendor fixes on the file's lines before anything is made of them.</summary>
		public virtual void PreprocessAufLines( List<List<string>> lineFields, string vendorCode ) {
		}

		/// <summary>Vendor fixes on the employees once they are made.</summary>
		public virtual void PostProcessEmployees( string vendorCode, Prototypes.Company company ) {
		}

		/// <summary>Fixes of the company's state infos once they are made.</summary>
		public virtual void PostProcessDestionationStates( Prototypes.Company company ) {
		}

		/// <summary>The last step of every import (derived values that the forms UI would otherwise set).</summary>
		public virtual void FinalizeImport( Prototypes.Company company ) {
		}

		/// <summary>
		/// Makes sure the covered individuals list the employee (a self-insured employee is covered
		/// under the form too): the row with IsEmployee set, else the one with the employee's SSN,
		/// else a new first row. That row takes the employee's name, SSN and birth date.
		/// </summary>
		public static void SetupEmployeeSelfCoveredIndividual( Prototypes.Employee employee ) {
			var ssn = ValidationManager.Digits( employee.Get<string>( "Ssn" ) );
			var self = employee.CoveredIndividuals.FirstOrDefault( ci => ci.Get<bool>( "IsEmployee" ) )
				?? employee.CoveredIndividuals.FirstOrDefault( ci => ssn.Length > 0 && ValidationManager.Digits( ci.Get<string>( "Ssn" ) ) == ssn );
			if ( self == null ) {
				self = (Prototypes.CoveredIndividual)EntityDefManager.CreateEntity( employee.GetType().Namespace + ".CoveredIndividual" );
				employee.CoveredIndividuals.Insert( 0, self );
			}
			self.Set( "IsEmployee", true );
			EntityDefManager.CopyFieldsFromEmployee( self );
		}

		/// <summary>Writes the SSNs as 123-45-6789 and the birth dates as MM/dd/yyyy (employee and covered individuals).</summary>
		public static void NormalizeEmployeeSsnDobFields( Prototypes.Employee employee ) {
			foreach ( var entity in new Entity[] { employee }.Concat( employee.CoveredIndividuals ) ) {
				if ( entity.Has( "Ssn" ) )
					entity.Set( "Ssn", FormatSsn( entity.Get<string>( "Ssn" ) ) );
				if ( entity.Has( "Dob" ) )
					entity.Set( "Dob", FormatDate( entity.Get<string>( "Dob" ) ) );
			}
		}

		/// <summary>Nine digits (with or without separators) as 123-45-6789; anything else unchanged.</summary>
		internal static string FormatSsn( string ssn ) {
			var d = ValidationManager.Digits( ssn );
			return d.Length == 9 && Regex.IsMatch( ssn.Trim(), @"^[\d\- ]+$" ) ? d.Substring( 0, 3 ) + "-" + d.Substring( 3, 2 ) + "-" + d.Substring( 5 ) : ssn;
		}

		/// <summary>A date in one of the usual forms as MM/dd/yyyy; anything else unchanged.</summary>
		internal static string FormatDate( string date ) {
			DateTime value;
			if ( date != null && DateTime.TryParseExact( date.Trim(), s_dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value ) )
				return value.ToString( "MM/dd/yyyy", CultureInfo.InvariantCulture );
			return date;
		}

		Entity create( string entityName ) {
			return EntityDefManager.CreateEntity( FormLetter, EntityDefManager.RunAsYear, entityName );
		}

		static Prototypes.Employee requireEmployee( Prototypes.Employee employee, List<string> line ) {
			if ( employee == null )
				throw new FormatException( "An AUF " + line[ 0 ] + " line comes before any EMP line." );
			return employee;
		}

		static void setValues( Entity entity, List<KeyValuePair<string, string>> values ) {
			foreach ( var value in values )
				if ( !setValue( entity, value ) )
					Logger.Log( "AUF field {0} is not a field of {1}; skipped.", value.Key, entity.GetType().Name );
		}

		static bool setValue( Entity entity, KeyValuePair<string, string> value ) {
			if ( !entity.Has( value.Key ) || Entity.StateTaggedName.IsMatch( value.Key ) && entity is Prototypes.Company )
				return false;
			try {
				entity.Set( value.Key, value.Value );
			} catch ( FormatException ) {
				Logger.Log( "AUF field {0} has the value \"{1}\", which is not valid; skipped.", value.Key, value.Value );
			}
			return true;
		}

		/// <summary>A company value tagged with a state ("JanTotalEmpCountStateNJ") goes to that state's info.</summary>
		void setStateValue( Prototypes.Company company, KeyValuePair<string, string> value ) {
			var m = Entity.StateTaggedName.Match( value.Key );
			if ( !m.Success ) {
				Logger.Log( "AUF field {0} is not a field of the company; skipped.", value.Key );
				return;
			}
			var code = m.Groups[ 2 ].Value;
			var info = company.StateAleMemberInfos.FirstOrDefault( s => s.Get<string>( "StateCode" ) == code );
			if ( info == null ) {
				info = (Prototypes.StateAleMemberInfo)create( "StateAleMemberInfo" );
				info.Set( "StateCode", code );
				company.StateAleMemberInfos.Add( info );
			}
			setValues( info, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>( m.Groups[ 1 ].Value, value.Value ) } );
		}
	}
}
