namespace AcaSupport.F1095C.Y2024 {
	/// <summary>
	/// An employee receiving a 2024 1095-C: Part I and the offer, share and safe-harbor codes of Part II by month.
	/// Its fields are those of 2020 (AcaSupport.F1095C.Y2020.Employee); it is also read by field name.
	/// </summary>
	public class Employee:AcaSupport.F1095C.Y2020.Employee {
		/// <summary>A field by name (as Get and Set), e.g. this["JanEmpShare"].</summary>
		public object this[ string path ] { get { return Get( path ); } set { Set( path, value ); } }
	}
}
