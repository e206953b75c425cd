using System.Windows.Controls;
using System.Windows.Input;

namespace AcaPreparer
{
    /// <summary>
    /// A step UI that edits the employee grids; PreparerWindow's Edit menu and Ctrl+C/V/X act
    /// through it.
    /// </summary>
    public interface IEmployeeEditor
    {
        void AddEmployee();

        void AddMultipleEmployees();

        void AddCoveredIndividual();

        void AddMultipleCoveredIndividuals();

        void RemoveSelectedEmployee();

        void RemoveSelectedCoveredIndividual();

        void RemoveMultipleEmployees();

        void RemoveMultipleCoveredIndividuals();

        void Cut();

        void Copy();

        void Paste();

        void Find();

        void FindAndReplace();

        void Sort();

        void ImportCsvFile();

        void HandleControlKey(Key key);

        void HandleMenu(MenuItem menu);
    }
}
