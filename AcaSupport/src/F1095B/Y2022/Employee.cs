namespace AcaSupport.F1095B.Y2022 {
	/// <summary>
	/// The responsible individual of a 2022 1095-B (Part I), with the coverage provider of Part III.
	/// Its fields are those of 2021 (AcaSupport.F1095B.Y2021.Employee).
	/// </summary>
	public class Employee:AcaSupport.F1095B.Y2021.Employee {
	}
}
