using System;

namespace AcaPreparer
{
    /// <summary>
    /// A page of the company step's state pages (the Federal page and one per state), kept by
    /// StatePageManager.
    /// </summary>
    public interface IStatePageUiNew
    {
        StatePageUiViewModel Vm { get; }

        event Action<bool, string> MonthlyValueChanged;

        void Init(PreparerWindow.ViewModel windowVm);
    }
}
