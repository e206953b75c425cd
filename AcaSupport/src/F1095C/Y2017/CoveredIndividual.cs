namespace AcaSupport.F1095C.Y2017 {
	/// <summary>
	/// An individual covered under an employee's self-insured coverage (2017 1095-C Part III).
	/// Its fields are those of 2015 (AcaSupport.F1095C.Y2015.CoveredIndividual).
	/// </summary>
	public class CoveredIndividual:AcaSupport.F1095C.Y2015.CoveredIndividual {
	}
}
