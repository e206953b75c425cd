namespace AcaSupport.F1095B.Y2019 {
	/// <summary>
	/// The responsible individual of a 2019 1095-B (Part I), with the coverage provider of Part III.
	/// Its fields are those of 2018 (AcaSupport.F1095B.Y2018.Employee).
	/// </summary>
	public class Employee:AcaSupport.F1095B.Y2018.Employee {
	}
}
