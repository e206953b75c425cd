using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace AcaSupport {
	/// <summary>
	/// Every error ValidationManager found, of all records, for the program's summary of what is
	/// left to fix.
	/// </summary>
	public class AggregatedSummaryValidationErrors:ObservableCollection<EntityValidationError> {
		public static AggregatedSummaryValidationErrors Instance { get; } = new AggregatedSummaryValidationErrors();

		/// <summary>Removes the errors that match; returns how many.</summary>
		public int RemoveAll( Predicate<EntityValidationError> match ) {
			var matching = this.Where( e => match( e ) ).ToList();
			foreach ( var e in matching )
				Remove( e );
			return matching.Count;
		}
	}
}
