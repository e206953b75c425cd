namespace AcaSupport {
	/// <summary>
	/// Notes in the log what the user added and removed in this session: employees, and employees'
	/// destination states.
	/// </summary>
	public static class SessionEdits {
		public static void AddEmployee( Entity employee ) {
			Logger.Log( "Session edit: employee {0} added.", employee.EntityId );
		}

		public static void RemoveEmployee( Entity employee ) {
			Logger.Log( "Session edit: employee {0} removed.", employee.EntityId );
		}

		public static void AddEmployeeDestinationState( Entity employee, string stateCode ) {
			Logger.Log( "Session edit: destination state {0} added to employee {1}.", stateCode, employee.EntityId );
		}

		public static void RemoveEmployeeDestinationState( Entity employee, string stateCode ) {
			Logger.Log( "Session edit: destination state {0} removed from employee {1}.", stateCode, employee.EntityId );
		}
	}
}
