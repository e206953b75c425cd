namespace AcaSupport.F1095B {
	/// <summary>
	/// Imports an AUF file of 1095-B data (the 1095-B entity classes of the run-as year); 1095-B
	/// files need none of the fix-ups of the 1095-C importer.
	/// </summary>
	public class AufImporter:AufImporterBase {
	}
}
