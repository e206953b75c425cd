namespace AcaSupport.F1095B.Y2023 {
	/// <summary>
	/// An individual covered under a 2023 1095-B (Part IV).
	/// Its fields are those of 2021 (AcaSupport.F1095B.Y2021.CoveredIndividual).
	/// </summary>
	public class CoveredIndividual:AcaSupport.F1095B.Y2021.CoveredIndividual {
	}
}
