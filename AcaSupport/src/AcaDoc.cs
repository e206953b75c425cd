/*
 * Saves and loads the company document as XML. Serialize hands the company to write, which emits
 * each entity's fields and then recurses into the company's employees, ALE members and state
 * infos, and into each employee's covered individuals. Deserialize parses the text and rebuilds
 * the same tree through read, creating each entity from its stored type name. Change tracking is
 * switched off for the whole load, so loaded values are not recorded as edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace AcaSupport {
	/// <summary>
	/// The company document the program works on and saves (the .eaca file's content).
	/// </summary>
	/// <remarks>
	/// Serialize writes XML:
	/// <code>
	/// &lt;AcaDoc AufVersion="1.0"&gt;
	///   &lt;Entity Type="AcaSupport.F1095C.Y2023.Company" EntityId="..." AcdStatus="Unchanged"&gt;
	///     &lt;Field Name="Ein" Value="12-3456789" Original="..."/&gt;   (Value absent: null; Original: filed value of a changed field)
	///     &lt;Employees&gt;&lt;Entity ...&gt; ... &lt;CoveredIndividuals&gt;&lt;Entity .../&gt;&lt;/CoveredIndividuals&gt;&lt;/Entity&gt;&lt;/Employees&gt;
	///     &lt;AleMembers&gt;...&lt;/AleMembers&gt; &lt;StateAleMemberInfos&gt;...&lt;/StateAleMemberInfos&gt;
	///     &lt;RegisteredSsn&gt;123456789&lt;/RegisteredSsn&gt;
	///   &lt;/Entity&gt;
	/// &lt;/AcaDoc&gt;
	/// </code>
	/// An employee also keeps HaveCoveredIndividualsChanged and its OriginalValueLockOverride
	/// entries (&lt;Lock Name Value/&gt;), so a correction can be saved and resumed.
	/// </remarks>
	public class AcaDoc {
		public Prototypes.Company Company { get; set; }
		/// <summary>The version of the AUF file the company was imported from.</summary>
		public decimal AufVersion { get; set; }

		public static string Serialize( AcaDoc doc ) {
			// The version is written in invariant culture, so 1.5 stays "1.5" on any machine;
			// Deserialize parses it the same way.
			var root = new XElement( "AcaDoc", new XAttribute( "AufVersion", doc.AufVersion.ToString( CultureInfo.InvariantCulture ) ) );
			if ( doc.Company != null )
				root.Add( write( doc.Company ) );
			return root.ToString();
		}

		/// <summary>Reads a document written by Serialize. Loading is never tracked as a change.</summary>
		public static AcaDoc Deserialize( string document ) {
			var root = XElement.Parse( document );
			// A document without an AufVersion attribute loads with version 0.
			var doc = new AcaDoc { AufVersion = decimal.Parse( (string)root.Attribute( "AufVersion" ) ?? "0", CultureInfo.InvariantCulture ) };
			// The caller's tracking setting is kept so that the finally block restores it,
			// whatever it was, even when reading throws.
			bool tracking = Entity.IsChangeTrackingEnabled;
			Entity.IsChangeTrackingEnabled = false;
			try {
				// Only the first top-level Entity element is read as the company; a document
				// without one loads with a null Company.
				var company = root.Element( "Entity" );
				if ( company != null )
					doc.Company = (Prototypes.Company)read( company );
			} finally {
				Entity.IsChangeTrackingEnabled = tracking;
			}
			return doc;
		}

		static XElement write( Entity entity ) {
			var e = new XElement( "Entity",
				new XAttribute( "Type", entity.GetType().FullName ),
				new XAttribute( "EntityId", entity.EntityId ?? "" ),
				new XAttribute( "AcdStatus", entity.AcdStatus.ToString() ) );
			foreach ( var p in entity.Properties ) {
				var field = new XElement( "Field", new XAttribute( "Name", p.PropertyName ) );
				var value = toText( entity.GetValue( p.Property ) );
				// A null value leaves out the Value attribute, which read then passes to Set as
				// null.
				if ( value != null )
					field.Add( new XAttribute( "Value", value ) );
				if ( p.HasOriginal )
					field.Add( new XAttribute( "Original", toText( p.TrackedOriginalValue ) ?? "" ) );
				e.Add( field );
			}
			var company = entity as Prototypes.Company;
			if ( company != null ) {
				e.Add( new XElement( "Employees", company.Employees.Select( write ) ) );
				e.Add( new XElement( "AleMembers", company.AleMembers.Select( write ) ) );
				e.Add( new XElement( "StateAleMemberInfos", company.StateAleMemberInfos.Select( write ) ) );
				e.Add( company.RegisteredSsns.Select( s => new XElement( "RegisteredSsn", s ) ) );
			}
			var employee = entity as Prototypes.Employee;
			if ( employee != null ) {
				e.Add( new XAttribute( "HaveCoveredIndividualsChanged", employee.HaveCoveredIndividualsChanged ) );
				e.Add( employee.OriginalValueLockOverride.Select( kv => new XElement( "Lock", new XAttribute( "Name", kv.Key ), new XAttribute( "Value", toText( kv.Value ) ?? "" ) ) ) );
				e.Add( new XElement( "CoveredIndividuals", employee.CoveredIndividuals.Select( write ) ) );
			}
			return e;
		}

		static Entity read( XElement e ) {
			var entity = EntityDefManager.CreateEntity( (string)e.Attribute( "Type" ) );
			entity.EntityId = (string)e.Attribute( "EntityId" );
			entity.AcdStatus = (AcdStatus)Enum.Parse( typeof( AcdStatus ), (string)e.Attribute( "AcdStatus" ) );
			// Held true only while the stored fields are assigned; it is cleared before the child
			// entities are added.
			entity.IgnoreOnChange = true;
			foreach ( var field in e.Elements( "Field" ) ) {
				var property = entity.GetProperty( (string)field.Attribute( "Name" ) );
				// A field the entity type does not have is skipped, so the rest of the file still
				// loads.
				if ( property == null )
					continue;
				// Values arrive as text; the original is restored after the value so that
				// GetHasChanged compares the two loaded values.
				entity.Set( property.PropertyName, (string)field.Attribute( "Value" ) );
				var original = field.Attribute( "Original" );
				if ( original != null ) {
					property.HasOriginal = true;
					property.TrackedOriginalValue = ValueCoercion.Coerce( original.Value, property.Property.PropertyType );
					property.IsChanged = property.GetHasChanged();
				}
			}
			entity.IgnoreOnChange = false;
			var company = entity as Prototypes.Company;
			if ( company != null ) {
				foreach ( var child in children( e, "Employees" ) )
					company.Employees.Add( (Prototypes.Employee)read( child ) );
				foreach ( var child in children( e, "AleMembers" ) )
					company.AleMembers.Add( (Prototypes.AleMember)read( child ) );
				foreach ( var child in children( e, "StateAleMemberInfos" ) )
					company.StateAleMemberInfos.Add( (Prototypes.StateAleMemberInfo)read( child ) );
				company.RegisteredSsns.AddRange( e.Elements( "RegisteredSsn" ).Select( s => s.Value ) );
			}
			var employee = entity as Prototypes.Employee;
			if ( employee != null ) {
				foreach ( var child in children( e, "CoveredIndividuals" ) )
					employee.CoveredIndividuals.Add( (Prototypes.CoveredIndividual)read( child ) );
				// A file without this attribute loads as false.
				employee.HaveCoveredIndividualsChanged = (bool?)e.Attribute( "HaveCoveredIndividualsChanged" ) ?? false;
				foreach ( var l in e.Elements( "Lock" ) )
					employee.OriginalValueLockOverride[ (string)l.Attribute( "Name" ) ] = (string)l.Attribute( "Value" );
			}
			return entity;
		}

		static IEnumerable<XElement> children( XElement e, string collection ) {
			var c = e.Element( collection );
			// A missing collection element yields no children, so an entity saved without that
			// element loads with an empty list.
			return c == null ? Enumerable.Empty<XElement>() : c.Elements( "Entity" );
		}

		static string toText( object value ) {
			// Invariant culture keeps numbers and dates the same on every machine; for example,
			// the decimal 1234.5 always becomes "1234.5".
			return value == null ? null : Convert.ToString( value, CultureInfo.InvariantCulture );
		}
	}
}
