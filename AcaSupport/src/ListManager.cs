using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace AcaSupport {
	/// <summary>
	/// Supplies the drop-down lists of the run-as year (EntityDefManager.RunAsYear).
	/// </summary>
	/// <remarks>
	/// List data format (embedded text resources: "yearlylistfunctions.{year}" for each year,
	/// "globallists" for GlobalListManager; files in AcaSupport/Resources, UTF-8):
	/// <code>
	/// # a comment line
	/// [ListName]              starts a list
	/// value                   an item, as written (trimmed)
	/// value ? FieldName       an item listed only for a company whose boolean FieldName is true
	///                         (when CalculateLists is given no company, every item is listed)
	/// </code>
	/// Lists read by the program: DestinationStates, DestinationStateNames and
	/// DestinationStateDisplayNames (parallel: code, name, text shown), OfferOfCoverageCodes,
	/// PolicyOriginCodes; globally States, CountryCodes (with the parallel CountryNames),
	/// CompanySafeHarborCodes, EmployeeSafeHarborCodes, MonthNumbers.
	/// A year is added by adding its file (and, if wanted, its AcaSupport.Y{year}.YearlyListManager).
	/// </remarks>
	public class ListManager {
		static readonly Dictionary<int, ListManager> s_yearInstances = new Dictionary<int, ListManager>();

		readonly ResourceOrigin m_origin;
		List<KeyValuePair<string, List<KeyValuePair<string, string>>>> m_definitions;

		public ListManager( ResourceOrigin origin ) {
			m_origin = origin;
		}

		/// <summary>
		/// The list manager of the run-as year: that year's YearlyListManager when the library has
		/// one, else a manager reading that year's list data.
		/// </summary>
		public static ListManager Instance {
			get {
				int year = EntityDefManager.RunAsYear;
				lock ( s_yearInstances ) {
					ListManager manager;
					if ( !s_yearInstances.TryGetValue( year, out manager ) ) {
						var yearly = typeof( ListManager ).Assembly.GetType( "AcaSupport.Y" + year + ".YearlyListManager" );
						if ( yearly != null ) {
							manager = (ListManager)yearly.GetProperty( "Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly ).GetValue( null );
						} else {
							manager = new ListManager( new ResourceOrigin( ResourceOrigin.ResourceOriginTypes.EmbeddedResource, "yearlylistfunctions", null, year ) );
							manager.CalculateLists( null, false );
						}
						s_yearInstances[ year ] = manager;
					}
					return manager;
				}
			}
		}

		/// <summary>The lists by name; null until CalculateLists has run.</summary>
		public Dictionary<string, ObservableCollection<string>> Lists { get; private set; }

		/// <summary>
		/// Builds the lists for the company (items with a condition are kept only when the company
		/// meets it). They are built on every call, so they follow the company's current answers
		/// (force changes nothing).
		/// </summary>
		public void CalculateLists( Prototypes.Company company = null, bool force = false ) {
			if ( m_definitions == null )
				m_definitions = Parse( m_origin.ReadText() );
			var lists = new Dictionary<string, ObservableCollection<string>>();
			foreach ( var definition in m_definitions ) {
				lists[ definition.Key ] = new ObservableCollection<string>( definition.Value
					.Where( item => item.Value == null || company == null || company.Get<bool>( item.Value ) )
					.Select( item => item.Key ) );
			}
			Lists = lists;
		}

		/// <summary>Reads list data (format: see the class remarks) as lists of (item, condition field or null).</summary>
		internal static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> Parse( string text ) {
			var lists = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
			List<KeyValuePair<string, string>> current = null;
			int lineNumber = 0;
			foreach ( var rawLine in text.Split( '\n' ) ) {
				lineNumber++;
				var line = rawLine.Trim();
				if ( line.Length == 0 || line.StartsWith( "#" ) )
					continue;
				if ( line.StartsWith( "[" ) && line.EndsWith( "]" ) ) {
					current = new List<KeyValuePair<string, string>>();
					lists.Add( new KeyValuePair<string, List<KeyValuePair<string, string>>>( line.Substring( 1, line.Length - 2 ).Trim(), current ) );
					continue;
				}
				if ( current == null )
					throw new FormatException( "List data line " + lineNumber + " comes before any [ListName]." );
				int condition = line.IndexOf( " ? ", StringComparison.Ordinal );
				current.Add( condition < 0
					? new KeyValuePair<string, string>( line, null )
					: new KeyValuePair<string, string>( line.Substring( 0, condition ).Trim(), line.Substring( condition + 3 ).Trim() ) );
			}
			return lists;
		}

		public override string ToString() {
			return typeof( ListManager ).FullName + " " + m_origin + " (Lists: " + (Lists?.Count.ToString() ?? "-") + ")";
		}
	}
}
