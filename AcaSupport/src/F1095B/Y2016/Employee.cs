namespace AcaSupport.F1095B.Y2016 {
	/// <summary>
	/// The responsible individual of a 2016 1095-B (Part I), with the coverage provider of Part III.
	/// Its fields are those of 2015 (AcaSupport.F1095B.Y2015.Employee).
	/// </summary>
	public class Employee:AcaSupport.F1095B.Y2015.Employee {
	}
}
