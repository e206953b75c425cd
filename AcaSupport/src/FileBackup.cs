using System.IO;

namespace AcaSupport {
	/// <summary>
	/// Copies files without losing what they replace.
	/// </summary>
	public static class FileBackup {
		/// <summary>
		/// Copies src to dst: a file path, or a folder (an existing one, or a path ending in a
		/// separator) that receives the file under its own name. Missing folders are made. A file
		/// already at the destination is overwritten when overwrite is set; otherwise it is kept
		/// as "&lt;destination&gt;.old" (replacing an older one) before the copy.
		/// </summary>
		public static void CopyFile( string src, string dst, bool overwrite = false ) {
			if ( Directory.Exists( dst ) || dst.EndsWith( Path.DirectorySeparatorChar.ToString() ) || dst.EndsWith( Path.AltDirectorySeparatorChar.ToString() ) )
				dst = Path.Combine( dst, Path.GetFileName( src ) );
			if ( !File.Exists( src ) )
				throw new FileNotFoundException( "Nothing to copy: \"" + src + "\" does not exist.", src );
			var folder = Path.GetDirectoryName( Path.GetFullPath( dst ) );
			Directory.CreateDirectory( folder );
			if ( File.Exists( dst ) && !overwrite )
				File.Move( dst, dst + ".old", true );
			File.Copy( src, dst, true );
			Logger.Log( "Copied \"{0}\" to \"{1}\".", src, dst );
		}
	}
}
