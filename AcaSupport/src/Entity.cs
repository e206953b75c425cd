using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace AcaSupport {
	/// <summary>
	/// Base of every ACA record (company, employee, covered individual, ALE member, state info).
	/// Its fields are dependency properties registered with RegisterProperty by the year and form
	/// classes; they are read and written by name with Get/Set/Has. While change tracking is on, each
	/// change of a field is compared with the value that was filed, and the AcdStatus follows.
	/// </summary>
	public abstract class Entity:DependencyObject, INotifyPropertyChanged {
		/// <summary>The properties registered per owner type.</summary>
		static readonly Dictionary<Type, List<DependencyProperty>> s_registered = new Dictionary<Type, List<DependencyProperty>>();
		/// <summary>All properties of a type, its base types' included, by name (any case).</summary>
		static readonly ConcurrentDictionary<Type, Dictionary<string, DependencyProperty>> s_typeProperties = new ConcurrentDictionary<Type, Dictionary<string, DependencyProperty>>();
		/// <summary>A state page names a field "&lt;name&gt;State&lt;code&gt;", e.g. "JanTotalEmpCountStateNY".</summary>
		internal static readonly Regex StateTaggedName = new Regex( "^(.+)State([A-Z]{2})$" );
		/// <summary>Fields that are not printed on a form, so changing them needs no correction.</summary>
		static readonly HashSet<string> s_notCorrectable = new HashSet<string>( StringComparer.OrdinalIgnoreCase ) {
			"SortBy", "EmployeeId", "EmailAddress", "IsElectronicOnly", "Password", "PhoneNumber"
		};

		/// <summary>
		/// While true, edits are compared with the filed values (corrections). Set by the program
		/// when it opens a filed company for a correction; off for a first or additional filing.
		/// </summary>
		public static bool IsChangeTrackingEnabled { get; set; }
		/// <summary>
		/// True when the company information printed on every form (name, address, contact) differs
		/// from the filed one; every filed employee then needs a corrected form.
		/// </summary>
		public static bool IsCompanySetupChanged { get; set; }

		/// <summary>Stands for "keep the filed record as it is" where a status is compared with it.</summary>
		public static class AcdAction {
			public const AcdStatus Retain = AcdStatus.Unchanged;
		}

		/// <summary>
		/// Registers a field of an entity class (see F1095C.Y2023.AleMember). Its default is null for
		/// reference and nullable types and zero/false otherwise.
		/// </summary>
		public static DependencyProperty RegisterProperty( string name, Type propertyType, Type ownerType ) {
			var dp = DependencyProperty.Register( name, propertyType, ownerType,
				new PropertyMetadata( ValueCoercion.GetDefaultValue( propertyType ), onPropertyChanged ) );
			lock ( s_registered ) {
				List<DependencyProperty> list;
				if ( !s_registered.TryGetValue( ownerType, out list ) )
					s_registered[ ownerType ] = list = new List<DependencyProperty>();
				list.Add( dp );
			}
			return dp;
		}

		/// <summary>The fields of type, most derived first, by name.</summary>
		internal static Dictionary<string, DependencyProperty> GetTypeProperties( Type type ) {
			return s_typeProperties.GetOrAdd( type, t => {
				var map = new Dictionary<string, DependencyProperty>( StringComparer.OrdinalIgnoreCase );
				for ( var owner = t; owner != null && owner != typeof( Entity ); owner = owner.BaseType ) {
					// The fields are static readonly members: make sure they are registered.
					RuntimeHelpers.RunClassConstructor( owner.TypeHandle );
					List<DependencyProperty> list;
					lock ( s_registered ) {
						list = s_registered.TryGetValue( owner, out list ) ? list.ToList() : new List<DependencyProperty>();
					}
					foreach ( var dp in list )
						if ( !map.ContainsKey( dp.Name ) )
							map[ dp.Name ] = dp;
				}
				return map;
			} );
		}

		AcdStatus m_acdStatus;
		ObservableCollection<EntityProperty> m_properties;

		protected Entity() {
			EntityId = Guid.NewGuid().ToString();
			PropertyValidationErrors = new ObservableCollection<EntityValidationError>();
		}

		/// <summary>Identifies the record for its whole life (copies made with Clone share it).</summary>
		public string EntityId { get; set; }
		/// <summary>The record's id within its collection as the user sees it (an EIN, SSN or state code).</summary>
		public virtual string VisualId { get { return EntityId; } }
		/// <summary>While true, changes of fields raise no PropertyChanged and are not tracked.</summary>
		public bool IgnoreOnChange { get; set; }
		/// <summary>The errors ValidationManager found on this record (kept as one collection for bindings).</summary>
		public ObservableCollection<EntityValidationError> PropertyValidationErrors { get; private set; }
		/// <summary>The record this one belongs to (an employee's company, a covered individual's employee).</summary>
		internal Entity Parent { get; set; }

		public AcdStatus AcdStatus {
			get { return m_acdStatus; }
			set {
				if ( m_acdStatus == value )
					return;
				m_acdStatus = value;
				OnPropertyChanged( nameof( AcdStatus ) );
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string propertyName ) {
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		/// <summary>
		/// Raises PropertyChanged for path even though nothing was stored, so that what shows the
		/// field (e.g. its error style) is refreshed while value is still being edited.
		/// </summary>
		public void FireForcePropertyChanged( string path, object value ) {
			OnPropertyChanged( path );
		}

		/// <summary>Reads a field by name; null when this record has no such field (or throws, if asked).</summary>
		public dynamic Get( string path, bool throwOnUnregisteredProperty = false ) {
			var dp = findProperty( path, throwOnUnregisteredProperty );
			return dp == null ? null : GetValue( dp );
		}

		/// <summary>
		/// Reads a field by name converted to T (see ValueCoercion); default(T) when there is no such
		/// field. Values are always read as stored, so excludePropertiesFromEdits changes nothing here.
		/// </summary>
		public T Get<T>( string path, bool throwOnUnregisteredProperty = false, bool excludePropertiesFromEdits = false ) {
			var dp = findProperty( path, throwOnUnregisteredProperty );
			return dp == null ? default( T ) : (T)ValueCoercion.Coerce( GetValue( dp ), typeof( T ) );
		}

		/// <summary>Writes a field by name, converting value to the field's type. An unknown name is logged and ignored.</summary>
		public void Set( string path, object value ) {
			var dp = findProperty( path, false );
			if ( dp == null ) {
				Logger.Log( "{0} has no property \"{1}\"; the value is not set.", GetType().FullName, path );
				return;
			}
			SetValue( dp, ValueCoercion.Coerce( value, dp.PropertyType ) );
		}

		/// <summary>Whether this record has a field of that name.</summary>
		public bool Has( string path ) {
			return findProperty( path, false ) != null;
		}

		DependencyProperty findProperty( string path, bool throwOnUnregisteredProperty ) {
			var map = GetTypeProperties( GetType() );
			DependencyProperty dp = null;
			if ( !string.IsNullOrEmpty( path ) ) {
				// A grid column path may lead through its view model ("Employee.Ssn").
				var name = path.Substring( path.LastIndexOf( '.' ) + 1 );
				if ( !map.TryGetValue( name, out dp ) ) {
					var m = StateTaggedName.Match( name );
					if ( m.Success )
						map.TryGetValue( m.Groups[ 1 ].Value, out dp );
				}
			}
			if ( dp == null && throwOnUnregisteredProperty )
				throw new ArgumentException( GetType().FullName + " has no property \"" + path + "\"", nameof( path ) );
			return dp;
		}

		/// <summary>Copies the data (and the EntityId) of original into this record.</summary>
		public virtual void Clone( Entity original ) {
			EntityId = original.EntityId;
			var map = GetTypeProperties( GetType() );
			foreach ( var dp in GetTypeProperties( original.GetType() ).Values )
				if ( map.ContainsKey( dp.Name ) )
					Set( dp.Name, original.GetValue( dp ) );
		}

		/// <summary>Resets every field to its empty value ("" for text) without raising changes.</summary>
		public virtual void ClearData() {
			IgnoreOnChange = true;
			foreach ( var dp in GetTypeProperties( GetType() ).Values )
				SetValue( dp, dp.PropertyType == typeof( string ) ? "" : ValueCoercion.GetDefaultValue( dp.PropertyType ) );
			IgnoreOnChange = false;
		}

		/// <summary>
		/// Whether the field is shown but may not be edited on this record (see
		/// Prototypes.CoveredIndividual: the employee's own row takes its name, SSN and birth date
		/// from the employee).
		/// </summary>
		public virtual bool GetIsDisabledField( string path ) {
			return false;
		}

		/// <summary>One entry per field: its filed value and whether it was changed.</summary>
		public ObservableCollection<EntityProperty> Properties {
			get {
				if ( m_properties == null )
					m_properties = new ObservableCollection<EntityProperty>( GetTypeProperties( GetType() ).Values.Select( dp => new EntityProperty( this, dp ) ) );
				return m_properties;
			}
		}

		/// <summary>The Properties entry of a field, or null.</summary>
		public EntityProperty GetProperty( string path ) {
			var dp = findProperty( path, false );
			return dp == null ? null : Properties.FirstOrDefault( p => p.Property == dp );
		}

		/// <summary>
		/// Values pinned as the filed ones for fields that the program rewrites itself (e.g. an
		/// employee's DestinationState while a state page is removed); they win over the tracked value.
		/// </summary>
		internal virtual object GetOriginalValueOverride( string propertyName, out bool found ) {
			found = false;
			return null;
		}

		static void onPropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
			var entity = d as Entity;
			if ( entity == null || entity.IgnoreOnChange )
				return;
			if ( IsChangeTrackingEnabled ) {
				var property = entity.GetProperty( e.Property.Name );
				if ( !property.HasOriginal ) {
					property.HasOriginal = true;
					property.TrackedOriginalValue = e.OldValue;
				}
				property.IsChanged = property.GetHasChanged();
				if ( property.IsCorrectable )
					entity.RecalcWithParents();
			}
			entity.OnPropertyChanged( e.Property.Name );
		}

		/// <summary>Recalculates this record's status and then that of the records it belongs to.</summary>
		internal void RecalcWithParents() {
			var company = this as Prototypes.Company;
			for ( var e = Parent; company == null && e != null; e = e.Parent )
				company = e as Prototypes.Company;
			for ( var e = this; e != null; e = e.Parent )
				RecalcAcdStatus( e.GetType(), e, company, false );
		}

		/// <summary>
		/// Sets the status of a filed record (Unchanged or Changed) from its tracked fields: Changed
		/// when a correctable field differs from the filed value; for an employee also when its
		/// covered individuals changed or the company setup changed (IsCompanySetupChanged); for a
		/// company also when an ALE member or state info changed. Added and deleted records keep
		/// their status. includeChildren first recalculates an employee's covered individuals.
		/// </summary>
		public static void RecalcAcdStatus( Type entityType, Entity entity, Prototypes.Company company, bool includeChildren ) {
			if ( entity == null || (entity.AcdStatus != AcdStatus.Unchanged && entity.AcdStatus != AcdStatus.Changed) )
				return;
			var employee = entity as Prototypes.Employee;
			if ( includeChildren && employee != null )
				foreach ( var ci in employee.CoveredIndividuals )
					RecalcAcdStatus( ci.GetType(), ci, company, false );
			bool changed = entity.Properties.Any( p => p.IsCorrectable && p.GetHasChanged() );
			if ( employee != null && typeof( Prototypes.Employee ).IsAssignableFrom( entityType ) ) {
				changed = changed || IsCompanySetupChanged || employee.HaveCoveredIndividualsChanged
					|| employee.CoveredIndividuals.Any( ci => ci.AcdStatus != AcdStatus.Unchanged );
			}
			var co = entity as Prototypes.Company;
			if ( co != null && typeof( Prototypes.Company ).IsAssignableFrom( entityType ) ) {
				changed = changed || co.AleMembers.Any( a => a.AcdStatus != AcdStatus.Unchanged )
					|| co.StateAleMemberInfos.Any( s => s.AcdStatus != AcdStatus.Unchanged );
			}
			entity.AcdStatus = changed ? AcdStatus.Changed : AcdStatus.Unchanged;
		}

		/// <summary>
		/// Makes the current values the filed ones: every field counts as unchanged from here on.
		/// </summary>
		internal void AcceptValues() {
			foreach ( var p in Properties ) {
				p.HasOriginal = false;
				p.TrackedOriginalValue = null;
				p.IsChanged = false;
			}
		}

		internal static bool AreValuesEqual( object a, object b ) {
			// A blank text and a missing value are the same thing on a form.
			if ( a is string && (string)a == "" ) a = null;
			if ( b is string && (string)b == "" ) b = null;
			return Equals( a, b );
		}

		/// <summary>
		/// A field of an entity as change tracking sees it.
		/// </summary>
		public class EntityProperty {
			readonly Entity m_entity;

			internal EntityProperty( Entity entity, DependencyProperty property ) {
				m_entity = entity;
				Property = property;
			}

			internal DependencyProperty Property { get; private set; }
			/// <summary>True once a tracked change has recorded the filed value.</summary>
			internal bool HasOriginal { get; set; }
			internal object TrackedOriginalValue { get; set; }

			public string PropertyName { get { return Property.Name; } }

			/// <summary>The value as filed: pinned override, else the value before the first tracked change, else the current value.</summary>
			public object OriginalValue {
				get {
					bool found;
					var pinned = m_entity.GetOriginalValueOverride( PropertyName, out found );
					if ( found )
						return pinned;
					return HasOriginal ? TrackedOriginalValue : m_entity.GetValue( Property );
				}
			}

			/// <summary>Whether the last tracked change left the field different from the filed value.</summary>
			public bool IsChanged { get; internal set; }

			/// <summary>Whether the field is printed on a form, so that changing it needs a correction.</summary>
			public bool IsCorrectable { get { return !s_notCorrectable.Contains( PropertyName ); } }

			/// <summary>Compares the current value with the filed one now.</summary>
			public bool GetHasChanged() {
				return !AreValuesEqual( OriginalValue, m_entity.GetValue( Property ) );
			}

			public override string ToString() {
				return PropertyName + " = " + m_entity.GetValue( Property ) + (GetHasChanged() ? " (was " + OriginalValue + ")" : "");
			}
		}
	}
}
