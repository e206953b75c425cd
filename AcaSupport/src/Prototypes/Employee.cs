using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace AcaSupport.Prototypes {
	/// <summary>
	/// A recipient of a 1095 form with the individuals covered under it. The fields are declared
	/// by the year classes (AcaSupport.F1095{B|C}.Y{year}.Employee).
	/// </summary>
	public abstract class Employee:Entity {
		bool m_haveCoveredIndividualsChanged;

		protected Employee() {
			CoveredIndividuals = new ObservableCollection<CoveredIndividual>();
			CoveredIndividuals.CollectionChanged += onCoveredIndividualsChanged;
			OriginalValueLockOverride = new Dictionary<string, object>();
		}

		public ObservableCollection<CoveredIndividual> CoveredIndividuals { get; private set; }

		/// <summary>The company this employee belongs to.</summary>
		public Company Company { get { return Parent as Company; } }

		/// <summary>
		/// Values that count as filed for a field, whatever the field is set to in the meantime
		/// (the first value wins; see the destination-state handling of the company pages).
		/// </summary>
		public Dictionary<string, object> OriginalValueLockOverride { get; private set; }

		/// <summary>Set when covered individuals were added or removed under change tracking (the form's Part III changed).</summary>
		public bool HaveCoveredIndividualsChanged {
			get { return m_haveCoveredIndividualsChanged; }
			set {
				if ( m_haveCoveredIndividualsChanged == value )
					return;
				m_haveCoveredIndividualsChanged = value;
				OnPropertyChanged( nameof( HaveCoveredIndividualsChanged ) );
			}
		}

		public override string VisualId { get { return Get<string>( "Ssn" ); } }

		internal override object GetOriginalValueOverride( string propertyName, out bool found ) {
			object value;
			found = OriginalValueLockOverride.TryGetValue( propertyName, out value );
			return value;
		}

		void onCoveredIndividualsChanged( object sender, NotifyCollectionChangedEventArgs e ) {
			if ( e.NewItems != null )
				foreach ( Entity child in e.NewItems )
					child.Parent = this;
			if ( IsChangeTrackingEnabled && !IgnoreOnChange ) {
				HaveCoveredIndividualsChanged = true;
				RecalcWithParents();
			}
		}
	}
}
