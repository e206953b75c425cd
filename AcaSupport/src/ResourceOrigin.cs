using System;
using System.IO;
using System.Reflection;

namespace AcaSupport {
	/// <summary>
	/// Where a list manager's data comes from.
	/// </summary>
	public class ResourceOrigin {
		public enum ResourceOriginTypes {
			/// <summary>A text resource embedded in an assembly, named "{name}.{year}" ("{name}" when year is 0).</summary>
			EmbeddedResource,
		}

		/// <param name="type">Kind of source.</param>
		/// <param name="name">Resource name, e.g. "yearlylistfunctions".</param>
		/// <param name="assembly">The assembly holding the resource; null for AcaSupport.</param>
		/// <param name="year">Filing year of the data; 0 for data of every year.</param>
		public ResourceOrigin( ResourceOriginTypes type, string name, object assembly, int year ) {
			Type = type;
			Name = name;
			Assembly = assembly as Assembly ?? typeof( ResourceOrigin ).Assembly;
			Year = year;
		}

		internal ResourceOriginTypes Type { get; private set; }
		internal string Name { get; private set; }
		internal Assembly Assembly { get; private set; }
		internal int Year { get; private set; }

		/// <summary>The name the resource is stored under.</summary>
		internal string ResourceName { get { return Year == 0 ? Name : Name + "." + Year; } }

		/// <summary>Reads the whole resource as text.</summary>
		internal string ReadText() {
			using ( var stream = Assembly.GetManifestResourceStream( ResourceName ) ) {
				if ( stream == null )
					throw new InvalidOperationException( "No list data \"" + ResourceName + "\" is embedded in " + Assembly.GetName().Name + "." );
				using ( var reader = new StreamReader( stream ) )
					return reader.ReadToEnd();
			}
		}

		public override string ToString() {
			return Type + ":" + ResourceName;
		}
	}
}
