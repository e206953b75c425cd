using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AcaSupport.F1095C {
	/// <summary>
	/// Imports an acaup file.
	/// For backwards compatibility this class will read as many fields as may have been available for old
	/// acaup files.  This is as easy as searching the FieldTags and Values arrays for matching tag fields.
	/// New fields will always be referred to by their field index.
	/// </summary>
	public class AufImporter:AufImporterBase {

		/// <summary>
		/// All imports should call this after importing a company and its employees.
		/// Should cause import to happen without having to open the forms UI.
		/// </summary>
		/// <param name="company"></param>
		public override void FinalizeImport( AcaSupport.Prototypes.Company company ) {
			// The flag only ever turns on here and is never cleared. Any employee with a country
			// code other than "USA" sets it; a missing country code does not.
			company.Set( "HasForeignAddresses", company.Get<bool>( "HasForeignAddresses", false )
				|| company.Employees.Any( e => e.Get<string>( "CountryCode", true ) != null && e.Get<string>( "CountryCode", true ) != "USA" ) );
			foreach(var employee in company.Employees) {
				SetupEmployee(employee);
			}
			// An explicit true or false from the file is kept. Only an unset value is inferred
			// from the employees.
			if (company.Get<bool?>("IsSelfInsuredEmployer",true) == null) {
				if (company.Employees.Any(e=>e.Get<bool>("IsEmployerSponsoredSelfInsured",true))) {
					company.Set("IsSelfInsuredEmployer",true);
				}
			}
		}
		/// <summary>
		/// Common processing to be applied as an employee is initialzed from an import file.
		/// This is generally called from FinalizeImport and not directly after importing an employee.
		/// </summary>
		/// <param name="employee"></param>
		public static void SetupEmployee(Prototypes.Employee employee) {
			// Self-covered setup runs before SSN and DOB normalization for each employee.
			if (employee.Get<bool>("IsEmployerSponsoredSelfInsured",true)) {
				SetupEmployeeSelfCoveredIndividual(employee);
			}
			NormalizeEmployeeSsnDobFields(employee);
		}

		/// <summary>
		/// At this point in the importing process the lineFields collection will contain array of three lists of values per acaup file 
		/// (CMP#/Fields/Values,EMP#/Fields/Values.ECV#/Fields/Values,ECI#/Fields/Values).
		/// This method is called before those lineFields are used to create Company/Employee/Coverage/Members structure.
		/// Override this method to modify the lineFields to accommodate vendor related fixes.
		/// </summary>
		/// <param name="lineFields">array 3 lists: 0 comany fields, 1 employee fields, 2 eci fields without coverage fields essentially <para>
		/// CMP#/Fields/Values,EMP#/Fields/Values.ECV#/Fields/Values,ECI#/Fields/Values</para></param>
		/// <param name="vendorCode"></param>
		public override void PreprocessAufLines( List<List<string>> lineFields, string vendorCode ) {
			// The fix applies only to this vendor code. Other vendors' lines pass through
			// unchanged.
			if ( vendorCode == "MAS026" ) {
				VendorOverrides.Mas026.RemoveEMPsWithNoECVsOrECIs.Run( lineFields );
			}
		}
		/// <summary>
		/// Last stop for fixing things in the employee hierarchy after creating it from an import file.
		/// The employees are still in a list and none of the offets are correct.
		/// </summary>
		/// <param name="vendorCode"></param>
		/// <param name="company"></param>
		public override void PostProcessEmployees( string vendorCode, Prototypes.Company company ) {
			if ( vendorCode == "MAS026" ) {
				// Plan start months are removed only when running as 2015 or 2016.
				if ( EntityDefManager.RunAsYear == 2015 || EntityDefManager.RunAsYear == 2016 ) {
					VendorOverrides.Mas026.RemovePlanStartMonths.Run( company.Employees );
				}
			}
		}

		public override void PostProcessDestionationStates( Prototypes.Company company ) {
			// States are filtered only when the destination list exists. Without it, every state
			// entry is kept.
			if ( company.StateAleMemberInfos.Count > 0 && ListManager.Instance.Lists.ContainsKey( "DestinationStates" ) ) {
				var dests = ListManager.Instance.Lists[ "DestinationStates" ];
				for ( int i = 0; i < company.StateAleMemberInfos.Count; i++ ) {
					var info = company.StateAleMemberInfos[ i ];
					if ( !dests.Contains( info.Get( "StateCode" ) ) ) {
						// Removing an entry shifts the later ones down, so i is decremented to
						// recheck the same index. For example, with entries A, B, C where B is
						// removed, C moves to index 1 and is checked next.
						company.StateAleMemberInfos.Remove( info );
						i--;
					}
				}
			}

		}
	}
}
