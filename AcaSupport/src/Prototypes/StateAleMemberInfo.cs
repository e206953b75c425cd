namespace AcaSupport.Prototypes {
	/// <summary>
	/// The company's monthly employee counts for one state that mandates its own filing (1095-C,
	/// from 2019). Identified by its StateCode.
	/// </summary>
	public abstract class StateAleMemberInfo:Entity {
		public override string VisualId { get { return Get<string>( "StateCode" ); } }
	}
}
