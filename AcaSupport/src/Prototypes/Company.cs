using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace AcaSupport.Prototypes {
	/// <summary>
	/// The filer (ALE member for 1095-C, issuer for 1095-B) with its employees. The fields are
	/// declared by the year classes (AcaSupport.F1095{B|C}.Y{year}.Company).
	/// </summary>
	public abstract class Company:Entity {
		protected Company() {
			Employees = new ObservableCollection<Employee>();
			Employees.CollectionChanged += onChildrenChanged;
			StateAleMemberInfos = new ObservableCollection<StateAleMemberInfo>();
			StateAleMemberInfos.CollectionChanged += onChildrenChanged;
			AleMembers = new ObservableCollection<AleMember>();
			AleMembers.CollectionChanged += onChildrenChanged;
			RegisteredSsns = new List<string>();
		}

		public ObservableCollection<Employee> Employees { get; private set; }
		/// <summary>Per-state information (1095-C, from 2019) for the states the company files with.</summary>
		public ObservableCollection<StateAleMemberInfo> StateAleMemberInfos { get; private set; }
		/// <summary>Other members of the aggregated ALE group (1094-C Part IV).</summary>
		public ObservableCollection<AleMember> AleMembers { get; private set; }
		/// <summary>SSNs (digits only) of the employees whose forms have been filed; see EmployeeRegistry.</summary>
		internal List<string> RegisteredSsns { get; private set; }

		/// <summary>Only the 1094-C transmittal can be corrected on its own; a 1094-B is never corrected.</summary>
		public bool Is1094ChangePossible { get { return GetType().Namespace.StartsWith( "AcaSupport.F1095C" ); } }

		public override string VisualId { get { return Get<string>( "Ein" ); } }

		void onChildrenChanged( object sender, NotifyCollectionChangedEventArgs e ) {
			if ( e.NewItems != null )
				foreach ( Entity child in e.NewItems )
					child.Parent = this;
		}
	}
}
