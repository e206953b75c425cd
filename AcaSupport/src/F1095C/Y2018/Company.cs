namespace AcaSupport.F1095C.Y2018 {
	/// <summary>
	/// The applicable large employer (ALE member) of a 2018 1094-C transmittal, with its employees.
	/// Its fields are those of 2015 (AcaSupport.F1095C.Y2015.Company).
	/// </summary>
	public class Company:AcaSupport.F1095C.Y2015.Company {
	}
}
