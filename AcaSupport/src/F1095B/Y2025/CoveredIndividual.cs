namespace AcaSupport.F1095B.Y2025 {
	/// <summary>
	/// An individual covered under a 2025 1095-B (Part IV).
	/// Its fields are those of 2024 (AcaSupport.F1095B.Y2024.CoveredIndividual).
	/// </summary>
	public class CoveredIndividual:AcaSupport.F1095B.Y2024.CoveredIndividual {
	}
}
