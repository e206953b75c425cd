namespace AcaSupport {
	/// <summary>
	/// One failed validation rule on one property of one entity.
	/// </summary>
	public class EntityValidationError {
		/// <summary>EntityId of the entity in error.</summary>
		public string EntityId { get; set; }
		/// <summary>Kind of entity: "Company", "Employee", "CoveredIndividual", "AleMember" or "StateAleMemberInfo".</summary>
		public string EntityName { get; set; }
		/// <summary>Property in error (state-tagged, e.g. "JanTotalEmpCountStateNY", for a state's info); "" for the entity as a whole.</summary>
		public string PropertyName { get; set; }
		/// <summary>Short text shown where the field is.</summary>
		public string HoverText { get; set; }
		/// <summary>Full text shown in lists of errors.</summary>
		public string Description { get; set; }
		/// <summary>Wizard step (ProcessStep.StepIndex) from which on the error is shown: where its field is edited (ValidationManager.StepIndexOf).</summary>
		public int StepIndex { get; set; }

		public override string ToString() {
			return EntityName + "." + PropertyName + ": " + Description;
		}
	}
}
