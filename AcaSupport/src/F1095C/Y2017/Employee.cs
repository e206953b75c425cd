namespace AcaSupport.F1095C.Y2017 {
	/// <summary>
	/// An employee receiving a 2017 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// Its fields are those of 2015 (AcaSupport.F1095C.Y2015.Employee).
	/// </summary>
	public class Employee:AcaSupport.F1095C.Y2015.Employee {
	}
}
