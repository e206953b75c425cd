namespace AcaSupport {
	/// <summary>
	/// Supplies the lists that are the same in every filing year (embedded "globallists"; format:
	/// see ListManager).
	/// </summary>
	public class GlobalListManager:ListManager {
		static GlobalListManager m_instance;

		public static new GlobalListManager Instance {
			get {
				if ( m_instance == null ) {
					var manager = new GlobalListManager();
					manager.CalculateLists( null, false );
					m_instance = manager;
				}
				return m_instance;
			}
		}

		public GlobalListManager()
			: base( new ResourceOrigin( ResourceOrigin.ResourceOriginTypes.EmbeddedResource, "globallists", null, 0 ) ) {
		}
	}
}
