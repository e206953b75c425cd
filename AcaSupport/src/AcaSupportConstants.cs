namespace AcaSupport {
	/// <summary>
	/// Names and texts the library's rules share with the program.
	/// </summary>
	public static class AcaSupportConstants {
		/// <summary>Code values with a meaning of their own.</summary>
		public static class Codes {
			/// <summary>Country codes of a domestic address (the forms write "US", AUF files "USA").</summary>
			public static readonly string[] DomesticCountryCodes = { "", "US", "USA" };
		}

		/// <summary>How field names are built.</summary>
		public static class PropTags {
			/// <summary>A field of one state's info as a state page names it: "JanTotalEmpCountStateNY".</summary>
			public const string StateTagFormat = "{0}State{1}";
			/// <summary>Prefixes of the twelve months and of the all-year column of a monthly field.</summary>
			public static readonly string[] MonthPrefixes = { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
		}

		/// <summary>Names of the lists of ListManager and GlobalListManager.</summary>
		public static class ListIds {
			public const string DestinationStates = "DestinationStates";
			public const string OfferOfCoverageCodes = "OfferOfCoverageCodes";
			public const string PolicyOriginCodes = "PolicyOriginCodes";
			public const string States = "States";
			public const string CountryCodes = "CountryCodes";
			public const string CountryNames = "CountryNames";
			public const string EmployeeSafeHarborCodes = "EmployeeSafeHarborCodes";
		}

		/// <summary>Texts of the validation errors: {0} is the field's label.</summary>
		public static class Text {
			public const string Required = "{0} is required.";
			public const string RequiredHover = "Required";
			public const string BadSsn = "{0} must be 9 digits (123-45-6789).";
			public const string BadSsnHover = "Bad SSN";
			public const string BadEin = "{0} must be 9 digits (12-3456789).";
			public const string BadEinHover = "Bad EIN";
			public const string BadDate = "{0} must be a date (MM/DD/YYYY).";
			public const string BadDateHover = "Bad date";
			public const string BadNumber = "{0} must be a whole number.";
			public const string BadAmount = "{0} must be an amount in dollars and cents (0.00).";
			public const string BadNumberHover = "Bad number";
			public const string BadZip = "{0} must be a 5 or 9 digit ZIP code.";
			public const string BadZipHover = "Bad ZIP code";
			public const string NotInList = "{0} \"{1}\" is not one of the codes of this form.";
			public const string NotInListHover = "Unknown code";
			public const string DuplicateEin = "{0} is used by another ALE member.";
			public const string DuplicateEinHover = "Duplicate EIN";
			public const string NoSsnOrDob = "Either the SSN or the date of birth is required.";
			public const string NoCoveredIndividuals = "A self-insured employee needs covered individuals (at least the employee).";
			public const string CoveredIndividualErrors = "A covered individual has an error.";
			public const string NoAleMembers = "List the other members of the aggregated ALE group.";
			public const string AleMemberErrors = "An ALE member has an error.";
		}
	}
}
