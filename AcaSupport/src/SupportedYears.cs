using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AcaSupport {
	/// <summary>
	/// The filing years this library has entity classes for.
	/// </summary>
	public class SupportedYears:IEnumerable<int> {
		public static SupportedYears Instance { get; } = new SupportedYears();

		readonly int[] m_years = Enumerable.Range( 2015, 11 ).ToArray();

		public IEnumerator<int> GetEnumerator() {
			return ((IEnumerable<int>)m_years).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
