namespace AcaSupport.F1095B.Y2025 {
	/// <summary>
	/// The responsible individual of a 2025 1095-B (Part I), with the coverage provider of Part III.
	/// Its fields are those of 2024 (AcaSupport.F1095B.Y2024.Employee).
	/// </summary>
	public class Employee:AcaSupport.F1095B.Y2024.Employee {
	}
}
