/*
 * Pins down the field formats ValidationManager accepts, the wizard step each field's error
 * belongs to, and how PasswordGenerator behaves, each as a table of inputs and expected results.
 */
using AcaSupport;
using Xunit;

namespace AcaPreparer.Tests {
	/// <summary>The field formats ValidationManager holds the records to, and the recipients' passwords.</summary>
	public class ValidationRuleTests {
		/// <summary>
		/// An SSN is nine digits, bare or dashed 3-2-4; other dash positions, eight digits and all
		/// zeros fail.
		/// </summary>
		[Theory]
		[InlineData( "123-45-6789", true )]
		[InlineData( "123456789", true )]
		[InlineData( "000-00-0000", false )]
		[InlineData( "123-456-789", false )]
		[InlineData( "12345678", false )]
		public void Ssn( string text, bool valid ) {
			Assert.Equal( valid, ValidationManager.IsSsn( text ) );
		}

		/// <summary>
		/// An EIN is nine digits, bare or with a dash after the second digit; all zeros fail.
		/// </summary>
		[Theory]
		[InlineData( "12-3456789", true )]
		[InlineData( "123456789", true )]
		[InlineData( "123-456789", false )]
		[InlineData( "00-0000000", false )]
		public void Ein( string text, bool valid ) {
			Assert.Equal( valid, ValidationManager.IsEin( text ) );
		}

		/// <summary>
		/// An amount is non-negative, with an optional dollar sign, commas only between groups of
		/// three digits, and at most two decimal places.
		/// </summary>
		[Theory]
		[InlineData( "95", true )]
		[InlineData( "1,095.50", true )]
		[InlineData( "$12.5", true )]
		[InlineData( "-5.00", false )]
		[InlineData( "1.005", false )]
		[InlineData( "12,34", false )]
		public void Amount( string text, bool valid ) {
			Assert.Equal( valid, ValidationManager.IsAmount( text ) );
		}

		/// <summary>
		/// A date is month/day/year with one- or two-digit month and day, and it must exist on the
		/// calendar; ISO year-first order fails.
		/// </summary>
		[Theory]
		[InlineData( "02/28/2023", true )]
		[InlineData( "2/3/2023", true )]
		[InlineData( "02/30/2023", false )]
		[InlineData( "2023-02-03", false )]
		public void Date( string text, bool valid ) {
			Assert.Equal( valid, ValidationManager.IsDate( text ) );
		}

		/// <summary>
		/// A ZIP is five digits, optionally followed by a dash and four more.
		/// </summary>
		[Theory]
		[InlineData( "12345", true )]
		[InlineData( "12345-6789", true )]
		[InlineData( "1234", false )]
		[InlineData( "12345-67", false )]
		public void Zip( string text, bool valid ) {
			Assert.Equal( valid, ValidationManager.IsZip( text ) );
		}

		/// <summary>An error shows from the wizard step where its field is edited, so an earlier step's Next is not blocked by it.</summary>
		[Theory]
		[InlineData( false, "Company", "TotalNumberOfFormsFiled", 0 )]
		[InlineData( false, "Employee", "Ssn", 1 )]
		[InlineData( true, "Employee", "Ssn", 0 )]
		[InlineData( true, "Employee", "PolicyOriginCode", 1 )]
		[InlineData( false, "CoveredIndividual", "Dob", 2 )]
		[InlineData( false, "Employee", "", 2 )]
		[InlineData( false, "Employee", "EmailAddress", 3 )]
		[InlineData( false, "Employee", "JanOffer", 4 )]
		public void ErrorsShowFromTheStepOfTheirField( bool isFormB, string entityName, string property, int stepIndex ) {
			// Company fields map to step 0. An employee's Ssn maps to step 0 on form B but to step
			// 1 otherwise, and an empty property name falls on step 2.
			Assert.Equal( stepIndex, ValidationManager.StepIndexOf( isFormB, entityName, property ) );
		}

		[Fact]
		public void PasswordsFollowTheFilingAndTheRecord() {
			// Passwords are ten characters long and depend on both inputs: the same pair gives the
			// same password, and changing either input changes it.
			var password = PasswordGenerator.Generate( "1001", "employee-1" );
			Assert.Equal( 10, password.Length );
			Assert.Equal( password, PasswordGenerator.Generate( "1001", "employee-1" ) );
			Assert.NotEqual( password, PasswordGenerator.Generate( "1001", "employee-2" ) );
			Assert.NotEqual( password, PasswordGenerator.Generate( "1002", "employee-1" ) );
		}
	}
}
