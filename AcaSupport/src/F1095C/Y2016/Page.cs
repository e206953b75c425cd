namespace AcaSupport.F1095C.Y2016 {
	/// <summary>
	/// A page of the printed 2016 1095-C. The 2016 employee step names it in a using alias only;
	/// it holds nothing.
	/// </summary>
	public class Page {
	}
}
