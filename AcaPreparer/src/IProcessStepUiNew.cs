using System.Windows.Controls;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// The UI of one or more wizard steps (a year's CompanyUi or EmployeeUi). PreparerWindow creates
    /// it once, calls Init the first time it is shown and InitUpdate when it is shown again, SetStep
    /// for each of its steps, Validate before leaving a step, SetFocus for an error picked in the
    /// sidebar and Cleanup when the window closes.
    /// </summary>
    public interface IProcessStepUiNew
    {
        UserControl Control { get; }

        void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm);

        void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm);

        void SetStep(ProcessStep step);

        void Validate();

        void SetFocus(EntityValidationError error);

        void Cleanup();
    }
}
