namespace AcaSupport.F1095B.Y2018 {
	/// <summary>
	/// An individual covered under a 2018 1095-B (Part IV).
	/// Its fields are those of 2015 (AcaSupport.F1095B.Y2015.CoveredIndividual).
	/// </summary>
	public class CoveredIndividual:AcaSupport.F1095B.Y2015.CoveredIndividual {
	}
}
