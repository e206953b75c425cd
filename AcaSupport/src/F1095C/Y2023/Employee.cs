namespace AcaSupport.F1095C.Y2023 {
	/// <summary>
	/// An employee receiving a 2023 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// Its fields are those of 2020 (AcaSupport.F1095C.Y2020.Employee).
	/// </summary>
	public class Employee:AcaSupport.F1095C.Y2020.Employee {
	}
}
