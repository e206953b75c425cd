using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AcaSupport {
	/// <summary>
	/// The library's log. Every call goes to the current Implementation.
	/// </summary>
	public static class Logger {
		static readonly LoggerImplementation s_implementation = new LoggerImplementation();

		/// <summary>The object doing the writing; cast to LoggerImplementation to configure it.</summary>
		public static object Implementation { get { return s_implementation; } }

		/// <summary>Also gets each line written (the program's log window takes it), on the writing thread.</summary>
		public static Action<string> LineWritten { get; set; }

		/// <summary>Logs a line; args are formatted into format as string.Format does.</summary>
		public static void Log( string format, params object[] args ) {
			s_implementation.Write( args == null || args.Length == 0 ? format : string.Format( CultureInfo.InvariantCulture, format, args ), false );
		}

		/// <summary>Logs an error with the exception's message and stack.</summary>
		public static void Error( string message, Exception ex ) {
			s_implementation.Write( "ERROR: " + message + (ex == null ? "" : Environment.NewLine + ex), true );
		}
	}

	/// <summary>
	/// Writes log lines to the application log file (the same default as the settings'
	/// Paths.APPLICATIONLOGFILE: %TEMP%\BratalinACA.{user}.log) and to the trace listeners.
	/// </summary>
	public class LoggerImplementation {
		/// <summary>Nothing is written until this is switched on (the settings do so once loaded).</summary>
		public static bool EnableLogging { get; set; }

		/// <summary>
		/// When set and not empty, only lines that begin with one of these names (e.g. "Import: ...")
		/// are written; errors are always written.
		/// </summary>
		public List<string> LoggerCategories { get; set; }

		readonly string m_logFilePath = Path.Combine( Path.GetTempPath(), string.Format( "BratalinACA.{0}.log", Environment.UserName ) );

		readonly object m_lock = new object();

		internal void Write( string text, bool isError ) {
			if ( !EnableLogging )
				return;
			var categories = LoggerCategories?.Where( c => !string.IsNullOrWhiteSpace( c ) ).ToList();
			if ( !isError && categories != null && categories.Count > 0
				&& !categories.Any( c => text.StartsWith( c.Trim(), StringComparison.OrdinalIgnoreCase ) ) )
				return;
			var line = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture ) + "  " + text;
			System.Diagnostics.Trace.WriteLine( line );
			Logger.LineWritten?.Invoke( text );
			try {
				lock ( m_lock )
					File.AppendAllText( m_logFilePath, line + Environment.NewLine );
			} catch ( IOException ) {
				// A locked or missing log folder must not stop the program.
			} catch ( UnauthorizedAccessException ) {
			}
		}
	}
}
