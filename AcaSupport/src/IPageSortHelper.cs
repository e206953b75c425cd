namespace AcaSupport {
	/// <summary>
	/// Marks a page of the per-state pages (the program's StatePageUiBase classes); the program's
	/// StatePageManager orders the pages by PageName.
	/// </summary>
	public interface IPageSortHelper {
		string PageName { get; }
	}
}
