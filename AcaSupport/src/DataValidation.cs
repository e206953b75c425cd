using System.Collections.Generic;
using System.Linq;

namespace AcaSupport {
	/// <summary>
	/// The program's numbered validation messages: shown by number (GetValidationText), or named in
	/// an error text as "@84" (the program's EntityLinkConverter swaps that for ShortError).
	/// </summary>
	public static class DataValidation {
		public class Validation {
			public int ValidationNumber { get; set; }
			public string ShortError { get; set; }
		}

		public static readonly IList<Validation> Validations = new List<Validation> {
			new Validation { ValidationNumber = 84, ShortError = "Enter a whole number greater than zero." },
		};

		/// <summary>The message of that number; throws for a number that has none.</summary>
		public static string GetValidationText( int validationNumber ) {
			return Validations.Single( v => v.ValidationNumber == validationNumber ).ShortError;
		}
	}
}
