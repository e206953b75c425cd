using System.Collections.Generic;

namespace AcaSupport.Prototypes {
	/// <summary>
	/// A person covered under an employee's form (Part III / Part IV). The fields are declared by the
	/// year classes (AcaSupport.F1095{B|C}.Y{year}.CoveredIndividual).
	/// </summary>
	public abstract class CoveredIndividual:Entity {
		/// <summary>On the employee's own row these come from the employee (see AufImporterBase.SetupEmployeeSelfCoveredIndividual).</summary>
		internal static readonly HashSet<string> FieldsFromEmployee = new HashSet<string> { "FirstName", "MiddleName", "LastName", "Suffix", "Ssn", "Dob" };

		public override string VisualId { get { return Get<string>( "Ssn" ); } }

		/// <summary>The employee this individual is covered under.</summary>
		internal Employee Employee { get { return Parent as Employee; } }

		public override bool GetIsDisabledField( string path ) {
			var name = path == null ? "" : path.Substring( path.LastIndexOf( '.' ) + 1 );
			return FieldsFromEmployee.Contains( name ) && Get<bool>( "IsEmployee" );
		}
	}
}
