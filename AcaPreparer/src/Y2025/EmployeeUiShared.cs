namespace AcaPreparer.Y2025
{
	/// <summary>
	/// The 2025 employee steps (1095-B and 1095-C) call the same shared employee-step work as 2024
	/// (see Y2024.EmployeeUiShared); the column managers and MyGrid below likewise.
	/// </summary>
	public class EmployeeUiShared : Y2024.EmployeeUiShared
	{
	}

	public class EmployeeGridColumnManager : Y2024.EmployeeGridColumnManager
	{
	}

	public class CoveredIndividualGridColumnManager : Y2024.CoveredIndividualGridColumnManager
	{
	}

	public class MyGrid : Y2024.MyGrid
	{
	}
}
