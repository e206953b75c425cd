using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AcaSupport;
using AuditFileDLL;
using Xunit;
using static AcaPreparer.Tests.CoreTests.CoreFixture;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>What may be filed, reprinted, replaced or added, from the audit file's copies and the status service.</summary>
	[Collection( "Settings" )]
	public class DecisionTreeTests {
		readonly CoreFixture m_fixture;
		/// <summary>
		/// Counts how many times the tree calls the callback passed in by tree(); xUnit makes a new
		/// instance per test, so each test starts at 0. A count of 0 means the status service
		/// answered or was bypassed, and 1 means it was reported unreachable.
		/// </summary>
		int m_unavailable;

		public DecisionTreeTests( CoreFixture fixture ) {
			m_fixture = fixture;
			// Tab-separated lines of vendor, form name, warning and special paper; a vendor of "*"
			// still applies to VEND01, as the employer form's warning shows. Writing this before
			// each test leaves the file in place for every PopulatePackage call.
			File.WriteAllLines( Path.Combine( fixture.AppDir, PaperWarnings.FileName ), new[] {
				"VEND01\t1094-C_FORM\tPrint on plain paper\t",
				"*\t1095-C_EMPLOYER\tEmployer copy\tPerforated paper" } );
		}

		/// <summary>Federal printed (not e-filed), employee e-filed and still replaceable, employer printed.</summary>
		static AuditFileDLL.AuditFile filedAuditFile() {
			// Starts from the fixture's 2023 ACA1095C audit file with one transaction, so
			// CurrentTransaction and CurrentPackage have something to write into.
			var auditFile = NewAuditFile();
			// The federal copy's history holds the form name and type that a reprint takes up
			// later, and the type the package's federal form gets (AdHoc1095B, not the FormLike of
			// its logical form).
			auditFile.CurrentStatus.Copies.Add( new Copy { Type = FilingType.Federal, Printed = true,
				Histories = { new History { FormName = "1094-C_FORM", Type = AuditFileDLL.FormType.AdHoc1095B } } } );
			auditFile.CurrentStatus.Copies.Add( new Copy { Type = FilingType.Employee, Efiled = true, Replaceable = true } );
			auditFile.CurrentStatus.Copies.Add( new Copy { Type = FilingType.Employer, Printed = true } );
			return auditFile;
		}

		/// <summary>
		/// The callback is the tree's way to report an unreachable status service; the state codes
		/// are the states the tree decides about.
		/// </summary>
		AcaDecisionTree tree( AuditFileDLL.AuditFile auditFile, params string[] stateCodes ) {
			return new AcaDecisionTree( auditFile, () => m_unavailable++, stateCodes );
		}

		/// <summary>
		/// Each form is keyed to a report input file, which lands in the package form's
		/// ReportInputFile. The employer's Pdf form comes out as AdHocPdf in the package.
		/// </summary>
		static Dictionary<FilingForm, string> forms() {
			Func<FilingFormType, AcaSupport.FormType, string, FilingForm> form = ( type, formType, name ) =>
				new FilingForm { FilingFormType = type, LogicalForm = new LogicalForm { FormType = formType }, Description = name, FormPageNames = { name } };
			return new Dictionary<FilingForm, string> {
				{ form( FilingFormType.Federal, AcaSupport.FormType.FormLike, "1094-C_FORM" ), "federal.rpt" },
				{ form( FilingFormType.Employee, AcaSupport.FormType.Bratalin, "1095-C_EMPLOYEE" ), "employee.rpt" },
				{ form( FilingFormType.Employer, AcaSupport.FormType.Pdf, "1095-C_EMPLOYER" ), "employer.rpt" } };
		}

		[Fact]
		public async Task TheCopiesDecideWhatMayBeFiledAndThePackageHoldsTheSelection() {
			// The status service knows a California e-file that the audit file has not recorded yet.
			using ( var client = new HttpClient() )
				( await client.PostAsync( m_fixture.W2StatusUrl + "/RecordFiling", new FormUrlEncodedContent( new Dictionary<string, string> {
					{ "ein", Ein }, { "formType", "ACA1095C" }, { "year", "2023" },
					{ "type", "State" }, { "identifier", "CA" }, { "afid", "7" }, { "replaceable", "false" } } ) ) ).EnsureSuccessStatusCode();

			var auditFile = filedAuditFile();
			var decisions = tree( auditFile, "CA", "NJ" );
			// Zero unavailable calls shows the service answered.
			Assert.Equal( 0, m_unavailable );
			Assert.True( decisions.DidEfileState[ "CA" ] );
			// The service's record said "replaceable" false, so CA can neither be e-filed again
			// nor replaced.
			Assert.False( decisions.CanEfileState[ "CA" ] || decisions.CanReplaceEfileState[ "CA" ] );
			// The federal copy was printed but not e-filed, so the tree asks whether it was mailed
			// and still allows an e-file or a replacement print.
			Assert.True( decisions.AskIfMailedFederal && decisions.CanEfileFederal && decisions.CanEfileAdditionalFederal && decisions.CanReplacePrintFederal );
			Assert.True( decisions.CanReplaceEfileEmployee && decisions.CanEfileEmployee && decisions.CanEfileComplete );
			// The employee copy is e-filed and replaceable: it can be replaced, but not added to.
			Assert.False( decisions.CanEfileAdditionalEmployee || decisions.CanEfileAdditionalComplete );
			Assert.True( decisions.CanReplacePrintEmployer && decisions.CanFileAdditional );

			decisions.Mode = DecisionMode.Filing;
			decisions.IsEfileFederalSelected = true;
			decisions.IsPrintEmployerSelected = true;
			decisions.IsEfileStateSelected[ "NJ" ] = true;
			// The last argument gives the state filings their EmployeeCount: CA 4 and NJ 3.
			decisions.PopulatePackage( "1.2.3", 2.5m, forms(), 10, 1, 2, 0, new Dictionary<string, int> { { "CA", 4 }, { "NJ", 3 } } );

			var package = auditFile.CurrentPackage;
			Assert.Equal( Transaction.ActionType.BuildFiling, auditFile.CurrentTransaction.Action );
			Assert.Equal( 1, package.FilingChoice );
			// Federal and employer come first, then both states in the order handed to the tree.
			// CA is included although only NJ was selected. Identifier is null except on state
			// filings.
			Assert.Equal( new[] { ( FilingType.Federal, (string)null ), ( FilingType.Employer, null ), ( FilingType.State, "CA" ), ( FilingType.State, "NJ" ) },
				package.Filings.Select( f => ( f.Type, f.Identifier ) ) );
			var federal = package.Filings[ 0 ].Forms.Single();
			Assert.True( package.Filings[ 0 ].Efiled );
			// The type comes from the copy's history, and the warning comes from the VEND01 line
			// of the paper warnings file.
			Assert.Equal( ( "1094-C_FORM", "federal.rpt", AuditFileDLL.FormType.AdHoc1095B, "Print on plain paper" ), ( federal.FormName, federal.ReportInputFile, federal.Type, federal.PaperWarning ) );
			var employer = package.Filings[ 1 ].Forms.Single();
			Assert.Equal( ( AuditFileDLL.FormType.AdHocPdf, "Employer copy", "Perforated paper" ), ( employer.Type, employer.PaperWarning, employer.SpecialPaper ) );
			Assert.Equal( new[] { 4, 3 }, package.Filings.Skip( 2 ).Select( f => f.EmployeeCount ) );
		}

		[Fact]
		public void AnUnreachableStatusServiceIsReportedAndTheFileDecides() {
			try {
				// This debug line makes the status check throw. The tree reports it once through
				// the callback and decides from the audit file alone, so the employee copy stays
				// replaceable.
				m_fixture.WriteSettingsIni( "ThrowErrorOnCheckStatus=Y" );
				var decisions = tree( filedAuditFile(), "NJ" );
				Assert.Equal( 1, m_unavailable );
				Assert.True( decisions.CanReplaceEfileEmployee );
			} finally {
				// The settings are restored with no debug lines, so later tests in the collection
				// reach the service again.
				m_fixture.WriteSettingsIni();
			}
		}

		[Fact]
		public void BypassingTheStatusCheckWorksOnce() {
			try {
				// The bypass skips the check, so the throw flag never fires. The bypass line is
				// then removed from settings.ini, so it holds for one run only.
				m_fixture.WriteSettingsIni( "BypassCheckStatus=Y", "ThrowErrorOnCheckStatus=Y" );
				tree( filedAuditFile(), "NJ" );
				Assert.Equal( 0, m_unavailable );
				Assert.DoesNotContain( "BypassCheckStatus", File.ReadAllText( BratalinSettings.Paths.SettingsIniFilePath ) );
			} finally {
				m_fixture.WriteSettingsIni();
			}
		}

		[Fact]
		public void OnlyPrintedCopiesAreAskedAboutAndAMailedOneCanNoLongerBeEfiled() {
			var decisions = tree( filedAuditFile(), "NJ" );
			// When the callback returns null, AreFilingsProcessed returns null too.
			Assert.Null( decisions.AreFilingsProcessed( ( federal, employee, states ) => null ) );
			var answer = decisions.AreFilingsProcessed( ( federal, employee, states ) => {
				// Only printed copies are asked about: federal was printed, the employee copy was
				// only e-filed.
				Assert.True( federal );
				Assert.False( employee );
				return Tuple.Create( true, true, new Dictionary<string, bool>() );
			} );
			// The employee copy was e-filed: it counts as done only once it can't be replaced.
			Assert.Equal( ( true, false ), ( answer.Item1, answer.Item2 ) );
			// Once the federal copy is answered as processed, recomputing takes away its e-file
			// and replacement print.
			decisions.DetermineWhatHasBeenDone();
			Assert.False( decisions.CanEfileFederal || decisions.CanReplacePrintFederal );
		}

		[Fact]
		public void ACorrectionRefilesEveryDestinationAlreadyFiled() {
			var auditFile = filedAuditFile();
			var decisions = tree( auditFile, "NJ" );
			// In correction mode each copy is refiled the way it was filed (federal and employer
			// printed, employee e-filed), FilingChoice is 4, and unfiled NJ is left out.
			decisions.Mode = DecisionMode.Correction;
			decisions.PopulatePackage( "1.2.3", 2.5m, forms(), 10 );
			Assert.Equal( Transaction.ActionType.BuildCorrection, auditFile.CurrentTransaction.Action );
			Assert.Equal( 4, auditFile.CurrentPackage.FilingChoice );
			Assert.Equal( new[] { ( FilingType.Federal, false, true ), ( FilingType.Employee, true, false ), ( FilingType.Employer, false, true ) },
				auditFile.CurrentPackage.Filings.Select( f => ( f.Type, f.Efiled, f.Printed ) ) );
		}

		[Fact]
		public void AReprintTakesTheFormsLastPrinted() {
			var auditFile = filedAuditFile();
			var decisions = tree( auditFile, "NJ" );
			decisions.Mode = DecisionMode.Reprint;
			// Only the watermarked federal print is selected, so the package holds one printed
			// filing with Records set.
			decisions.IsPrintFederalWatermarkedSelected = true;
			decisions.PopulatePackage( "1.2.3", 2.5m, forms() );
			Assert.Equal( Transaction.ActionType.Reprint, auditFile.CurrentTransaction.Action );
			var filing = auditFile.CurrentPackage.Filings.Single();
			Assert.True( filing.Printed && filing.Records );
			// The form name comes from the federal copy's history, and the warning from the paper
			// warnings file.
			Assert.Equal( ( "1094-C_FORM", "Print on plain paper" ), ( filing.Forms.Single().FormName, filing.Forms.Single().PaperWarning ) );
		}

		[Fact]
		public void AnEmployeeNoticeReprintIsPrinted() {
			var auditFile = filedAuditFile();
			// A notice history is added to the e-filed employee copy; reprinting it still yields a
			// printed filing of that form.
			auditFile.CurrentStatus.Copies.Single( c => c.Type == FilingType.Employee ).Histories.Add(
				new History { FormName = "1095-C_NOTICE", Type = AuditFileDLL.FormType.AdHocBratalin } );
			var decisions = tree( auditFile, "NJ" );
			decisions.Mode = DecisionMode.Reprint;
			decisions.IsPrintEmployeeNoticeSelected = true;
			decisions.PopulatePackage( "1.2.3", 2.5m, forms() );
			var filing = auditFile.CurrentPackage.Filings.Single();
			Assert.True( filing.Printed );
			Assert.Equal( "1095-C_NOTICE", filing.Forms.Single().FormName );
		}

		[Fact]
		public void StartingOverIsSeenInAnAuditFileOpenedAsAaf() {
			// The name matches the audit-file name that the settings build for ACA 1095-C 2023.
			var path = Path.Combine( m_fixture.Folder, "AuditFile_ACAC_2023.aaf" );
			filedAuditFile().Save( path );
			var decisions = tree( AuditFileDLL.AuditFile.Load( path ), "NJ" );
			Assert.False( decisions.IsStartOver() );
			// Clearing the current status marks a start over, seen both by the tree and on
			// AuditFile.StartOver.
			decisions.ClearCurrentStatus();
			Assert.True( decisions.IsStartOver() && decisions.AuditFile.StartOver );

			File.Copy( path, Path.ChangeExtension( path, ".caf" ), true );
			// The same file loaded as .caf, even when given the cleared file's transactions, does
			// not read as a start over.
			var crashCopy = AuditFileDLL.AuditFile.Load( Path.ChangeExtension( path, ".caf" ) );
			crashCopy.Transactions = decisions.AuditFile.Transactions;
			Assert.False( tree( crashCopy, "NJ" ).IsStartOver() );
		}
	}
}
