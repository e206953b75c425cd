namespace AcaSupport.Y2023 {
	/// <summary>Supplies lists as queried for drop-downs or as used as parameters in queries</summary>
	public class YearlyListManager : ListManager {
		/// <summary>
		/// The single cached instance for this year. It is created lazily on first read of Instance
		/// and never replaced afterwards.
		/// </summary>
		static private YearlyListManager m_instance;
		/// <summary>
		/// Gets YearlyListManager Instance. Will be null if not initialized against a data source.
		/// </summary>
		new public static YearlyListManager Instance { get {
				if ( m_instance == null ) {
					m_instance = new YearlyListManager();
					// Lists are built once at creation from the embedded 2023 resource. Later
					// reads reuse them; they are not rebuilt.
					m_instance.CalculateLists( null, false );
				}
				return m_instance;
			} }
		/// <summary>
		/// Constructor
		/// </summary>
		public YearlyListManager()
			: base( new ResourceOrigin( ResourceOrigin.ResourceOriginTypes.EmbeddedResource, "yearlylistfunctions", null, 2023 ) ) {
		}
		/// <summary>
		/// Description of list proxy
		/// </summary>
		/// <returns>[type] (Lists: #)</returns>
		public override string ToString() {
			// Shows "-" when Lists is still null, so the text can be produced before lists exist.
			return typeof( YearlyListManager ).FullName + " (Lists: " + (Lists?.Count.ToString() ?? "-") + ")";
		}
	}
}
