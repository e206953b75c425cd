/*
 * View model for one state page entry wrapping a StateAleMemberInfo entity. Each property below
 * Entity reads through HandleGet under its own name and writes through HandleSet, always tagging
 * the write with typeof(StateAleMemberInfo). Entity exposes the wrapped object to the base class,
 * so the base class and the page share the same state record.
 */
using AcaSupport;
using AcaSupport.Prototypes;
using static AcaPreparer.PreparerWindow.ViewModel;
using System.Collections.ObjectModel;

namespace AcaPreparer;

public class StatePageUiViewModel : EntityViewModel
{
	/// <summary>
	/// Entity follows StateAleMemberInfo, so assigning that property changes which entity the base
	/// class works with.
	/// </summary>
	public override Entity Entity => this.StateAleMemberInfo;

	public bool IsEnabled
	{
		get => this.HandleGet(nameof(IsEnabled), null);
		set => this.HandleSet(nameof(IsEnabled), typeof(StateAleMemberInfo), value);
	}

	public StateAleMemberInfo? StateAleMemberInfo
	{
		get => this.HandleGet(nameof(StateAleMemberInfo), null);
		set => this.HandleSet(nameof(StateAleMemberInfo), typeof(StateAleMemberInfo), value);
	}

	public ObservableCollection<string>? CompanySafeHarborCodes
	{
		get => this.HandleGet(nameof(CompanySafeHarborCodes), null);
		set => this.HandleSet(nameof(CompanySafeHarborCodes), typeof(StateAleMemberInfo), value);
	}

	public bool HasChanged
	{
		// Unlike the other getters, this one passes false rather than null to HandleGet.
		get => this.HandleGet(nameof(HasChanged), false);
		set => this.HandleSet(nameof(HasChanged), typeof(StateAleMemberInfo), value);
	}

	public string StateCode
	{
		get => this.HandleGet(nameof(StateCode), null);
		set => this.HandleSet(nameof(StateCode), typeof(StateAleMemberInfo), value);
	}

	public string StateName
	{
		get => this.HandleGet(nameof(StateName), null);
		set => this.HandleSet(nameof(StateName), typeof(StateAleMemberInfo), value);
	}

	public string StateDisplayName
	{
		get => this.HandleGet(nameof(StateDisplayName), null);
		set => this.HandleSet(nameof(StateDisplayName), typeof(StateAleMemberInfo), value);
	}
}
