namespace AcaSupport.Prototypes {
	/// <summary>
	/// Another member of the company's aggregated ALE group (1094-C Part IV); see F1095C.Y2023.AleMember.
	/// </summary>
	public abstract class AleMember:Entity {
	}
}
