namespace AcaSupport.F1095B.Y2021 {
	/// <summary>
	/// The issuer or employer of 2021 1095-B forms (1094-B), with its covered employees.
	/// Its fields are those of 2015 (AcaSupport.F1095B.Y2015.Company).
	/// </summary>
	public class Company:AcaSupport.F1095B.Y2015.Company {
	}
}
