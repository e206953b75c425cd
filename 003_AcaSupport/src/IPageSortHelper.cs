namespace AcaSupport {
	/// <summary>
	/// Marks a page of the per-state pages (the program's StatePageUiBase classes).
	/// </summary>
	public interface IPageSortHelper {
	}
}
