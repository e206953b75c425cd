namespace AcaSupport.F1095C.Y2024 {
	/// <summary>
	/// The company's 2024 monthly employee counts for one state that mandates its own filing.
	/// Its fields are those of 2019 (AcaSupport.F1095C.Y2019.StateAleMemberInfo).
	/// </summary>
	public class StateAleMemberInfo:AcaSupport.F1095C.Y2019.StateAleMemberInfo {
	}
}
