namespace AcaSupport.F1095C.Y2020 {
	/// <summary>
	/// The applicable large employer (ALE member) of a 2020 1094-C transmittal, with its employees.
	/// Its fields are those of 2019 (AcaSupport.F1095C.Y2019.Company).
	/// </summary>
	public class Company:AcaSupport.F1095C.Y2019.Company {
	}
}
