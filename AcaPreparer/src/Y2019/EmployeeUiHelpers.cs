namespace AcaPreparer.Y2019
{
    // The 2019 employee steps (1095-B and 1095-C) share the grid helpers and MyGrid of 2018: their
    // callers use the same members in the same way.

    /// <summary>See AcaPreparer.Y2018.EmployeeUiShared.</summary>
    public class EmployeeUiShared : Y2018.EmployeeUiShared
    {
    }

    /// <summary>See AcaPreparer.Y2018.EmployeeGridColumnManager.</summary>
    public class EmployeeGridColumnManager : Y2018.EmployeeGridColumnManager
    {
    }

    /// <summary>See AcaPreparer.Y2018.CoveredIndividualGridColumnManager.</summary>
    public class CoveredIndividualGridColumnManager : Y2018.CoveredIndividualGridColumnManager
    {
    }

    /// <summary>See AcaPreparer.Y2018.MyGrid.</summary>
    public class MyGrid : Y2018.MyGrid
    {
    }
}
