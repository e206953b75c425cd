namespace AcaSupport.F1095C.Y2021 {
	/// <summary>
	/// The applicable large employer (ALE member) of a 2021 1094-C transmittal, with its employees.
	/// Its fields are those of 2019 (AcaSupport.F1095C.Y2019.Company).
	/// </summary>
	public class Company:AcaSupport.F1095C.Y2019.Company {
	}
}
