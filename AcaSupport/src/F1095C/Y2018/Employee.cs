namespace AcaSupport.F1095C.Y2018 {
	/// <summary>
	/// An employee receiving a 2018 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// Its fields are those of 2015 (AcaSupport.F1095C.Y2015.Employee).
	/// </summary>
	/// <seealso cref="AcaSupport.Entity" />
	public class Employee:AcaSupport.F1095C.Y2015.Employee {
	}
}
