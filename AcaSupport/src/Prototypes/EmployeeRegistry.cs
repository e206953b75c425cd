namespace AcaSupport.Prototypes {
	/// <summary>
	/// Keeps, with the company, which employees' forms have been filed (by SSN), and moves the
	/// records to the filed state once a filing is complete.
	/// </summary>
	public static class EmployeeRegistry {
		/// <summary>
		/// Called when a filing is complete: the employees not deleted are registered as filed, the
		/// current values become the filed ones, added and changed records become Unchanged, and
		/// deleted ones become ToBeRemoved (dropped before the next filing).
		/// </summary>
		public static void Update( Company company ) {
			company.RegisteredSsns.Clear();
			foreach ( var employee in company.Employees ) {
				if ( !accept( employee ) )
					continue;
				EnsureEmployeeExists( company, employee.Get<string>( "Ssn" ) );
				foreach ( var ci in employee.CoveredIndividuals )
					accept( ci );
				employee.HaveCoveredIndividualsChanged = false;
				employee.OriginalValueLockOverride.Clear();
			}
			foreach ( var member in company.AleMembers )
				accept( member );
			foreach ( var info in company.StateAleMemberInfos )
				accept( info );
			accept( company );
			Entity.IsCompanySetupChanged = false;
		}

		/// <summary>Registers the SSN (compared as digits only) as filed for the company if it is not yet.</summary>
		public static void EnsureEmployeeExists( Company company, string ssn ) {
			var digits = ValidationManager.Digits( ssn );
			if ( digits.Length > 0 && !company.RegisteredSsns.Contains( digits ) )
				company.RegisteredSsns.Add( digits );
		}

		/// <summary>Returns false for a record whose deletion was filed.</summary>
		static bool accept( Entity entity ) {
			entity.AcceptValues();
			if ( entity.AcdStatus == AcdStatus.Deleted || entity.AcdStatus == AcdStatus.ToBeRemoved ) {
				entity.AcdStatus = AcdStatus.ToBeRemoved;
				return false;
			}
			entity.AcdStatus = AcdStatus.Unchanged;
			return true;
		}
	}
}
