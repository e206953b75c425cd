using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AcaSupport {
	/// <summary>
	/// Knows the entity classes of each form and year and the rules that derive dependent values
	/// ("syncretize handlers").
	/// </summary>
	public class EntityDefManager {
		static readonly string[] s_months = AcaSupportConstants.PropTags.MonthPrefixes.Skip( 1 ).ToArray();
		static readonly string[] s_monthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

		public static EntityDefManager Instance { get; } = new EntityDefManager();

		/// <summary>
		/// The year whose entity classes, rules and lists are used (the filing year, or the newest
		/// supported year for an unsupported one). Set by the program from its settings.
		/// </summary>
		public static int RunAsYear { get; set; } = SupportedYears.Instance.Max();

		/// <summary>
		/// Creates the entity class of a form and year, AcaSupport.F1095{form}.Y{year}.{entityName}
		/// (e.g. "C", 2023, "Employee").
		/// </summary>
		internal static Entity CreateEntity( string form, int year, string entityName ) {
			return CreateEntity( "AcaSupport.F1095" + form + ".Y" + year + "." + entityName );
		}

		/// <summary>Creates an entity by the full name of its class.</summary>
		internal static Entity CreateEntity( string typeName ) {
			var type = typeof( Entity ).Assembly.GetType( typeName );
			if ( type == null || !typeof( Entity ).IsAssignableFrom( type ) )
				throw new InvalidOperationException( "There is no entity class " + typeName + "." );
			return (Entity)Activator.CreateInstance( type );
		}

		/// <summary>
		/// Derives the values that depend on others, before the entity is validated or saved:
		/// monthly values are reconciled with their all-year value (a monthly edit spreads the
		/// all-year value over the months; twelve equal months become the all-year value), the
		/// employee's own covered-individual row takes the employee's name, SSN and birth date,
		/// and an employee's other-coverage-provider id follows the provider's EIN and name.
		/// </summary>
		public void RunSyncretizeHandlers( Entity entity ) {
			if ( entity == null )
				return;
			foreach ( var group in GetMonthlyGroups( entity ) )
				reconcileMonths( entity, group.Key, group.Value );
			var ci = entity as Prototypes.CoveredIndividual;
			if ( ci != null && ci.Get<bool>( "IsEmployee" ) )
				CopyFieldsFromEmployee( ci );
			if ( entity is Prototypes.Employee && entity.Has( "OcpId" ) && string.IsNullOrEmpty( entity.Get<string>( "OcpId" ) )
				&& !string.IsNullOrEmpty( entity.Get<string>( "OcpEin" ) ) ) {
				entity.Set( "OcpId", F1095B.CoverageProvider.MakeOcpId( entity.Get<string>( "OcpEin" ), entity.Get<string>( "OcpCompanyName" ) ) );
			}
		}

		/// <summary>The employee's own covered-individual row shows the employee's name, SSN and birth date.</summary>
		internal static void CopyFieldsFromEmployee( Prototypes.CoveredIndividual ci ) {
			if ( ci.Employee == null )
				return;
			foreach ( var name in Prototypes.CoveredIndividual.FieldsFromEmployee.Where( n => ci.Has( n ) && ci.Employee.Has( n ) ) )
				ci.Set( name, ci.Employee.Get( name ) );
		}

		/// <summary>
		/// The all-year fields of the entity with their twelve monthly fields, in the namings the
		/// forms use: AllYear{X}/{Mon}{X}, CoveredAll12Months or CoveredAllYear/Covered{Mon},
		/// AllTwelveMonths/{Month}.
		/// </summary>
		internal static IEnumerable<KeyValuePair<string, string[]>> GetMonthlyGroups( Entity entity ) {
			foreach ( var name in Entity.GetTypeProperties( entity.GetType() ).Keys ) {
				string[] months = null;
				if ( name.StartsWith( "AllYear", StringComparison.Ordinal ) )
					months = s_months.Select( m => m + name.Substring( "AllYear".Length ) ).ToArray();
				else if ( name == "CoveredAll12Months" || name == "CoveredAllYear" )
					months = s_months.Select( m => "Covered" + m ).ToArray();
				else if ( name == "AllTwelveMonths" )
					months = s_monthNames;
				if ( months != null && months.All( entity.Has ) )
					yield return new KeyValuePair<string, string[]>( name, months );
			}
		}

		static void reconcileMonths( Entity entity, string allYear, string[] months ) {
			var all = entity.Get( allYear );
			var values = months.Select( m => (object)entity.Get( m ) ).ToList();
			bool isText = entity.GetProperty( allYear ).Property.PropertyType == typeof( string );
			if ( isText && !isEmpty( all ) && values.Any( v => !isEmpty( v ) && !Equals( v, all ) ) ) {
				// A month was given its own value: the all-year value now stands for the other months.
				for ( int i = 0; i < months.Length; i++ )
					if ( isEmpty( values[ i ] ) )
						entity.Set( months[ i ], all );
				entity.Set( allYear, "" );
			} else if ( !isEmpty( values[ 0 ] ) && values.All( v => Equals( v, values[ 0 ] ) ) ) {
				entity.Set( allYear, values[ 0 ] );
				foreach ( var m in months )
					entity.Set( m, isText ? (object)"" : null );
			}
		}

		static bool isEmpty( object value ) {
			return value == null || "".Equals( value ) || false.Equals( value );
		}
	}
}
