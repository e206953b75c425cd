namespace AcaPreparer.Y2017
{
	/// <summary>
	/// The 2017 pages call the same shared employee-page work as 2015 (see Y2015.EmployeeUiShared);
	/// the MyGrid and column managers below likewise.
	/// </summary>
	public class EmployeeUiShared : Y2015.EmployeeUiShared
	{
	}

	public class EmployeeGridColumnManager : Y2015.EmployeeGridColumnManager
	{
	}

	public class CoveredIndividualGridColumnManager : Y2015.CoveredIndividualGridColumnManager
	{
	}

	public class MyGrid : Y2015.MyGrid
	{
	}
}
