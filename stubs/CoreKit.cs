// Stand-in for the rest of the maker's TELTATRO.CoreKit (not to be had): lists, strings, file copies,
// the build's controller, log and Java check. Only what the kit calls; see shared/stubs.md.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// The maker's string tables are not part of this kit, so every lookup answers its text.
	/// </summary>
	public abstract class StringManager
	{
		public static string Get( Type owner, int id, string text )
		{
			return text;
		}

		public static string Get( StringList languages, Type owner, int id, string text )
		{
			return text;
		}

		public static string GetSL( Type owner, int id, string text )
		{
			return text;
		}
	}

	public class StringList : List<string>
	{
		public StringList( IEnumerable<string> strings ) : base( strings )
		{
		}

		public void TrimToCount( int count )
		{
			if( Count > count )
				RemoveRange( count, Count - count );
		}
	}

	public class UrlList : List<Url>
	{
		public UrlList()
		{
		}

		public UrlList( StringList list ) : base( list.Select( s => new Url( s ) ) )
		{
		}
	}

	public enum FileCopy { Update }
	public enum FileTreeOperation { TopLevelOnly, Recursive }
	public enum FolderCopy { Merge }
	public enum ReadOnlyAction { Clear }
	public enum PostCopyAction { AddReadOnly }

	public class FileSystem
	{
		public static readonly FileSystem Shared = new FileSystem();

		/// <summary>
		/// CopyContents adds each file it copies here.
		/// </summary>
		public UrlList CopiedFiles { get; set; }

		/// <summary>
		/// Copies one file, and creates the target's folder.
		/// </summary>
		public void CopyFile( IUrl from, IUrl to )
		{
			Directory.CreateDirectory( Path.GetDirectoryName( to.ToFileSystemPath() ) );
			File.Copy( from.ToFileSystemPath(), to.ToFileSystemPath(), true );
		}

		/// <summary>
		/// Copies the files of a folder that match include and not exclude into another, merged
		/// with what is there: each when its target is missing or older (FileCopy.Update), with
		/// the target's read-only flag cleared before and set after. onCopied, when not null,
		/// hears of each file copied.
		/// </summary>
		public void CopyContents( FileCopy copy, IUrl from, IUrl to, string include, string exclude, FileTreeOperation tree,
			FolderCopy folders, ReadOnlyAction readOnly, PostCopyAction postCopy, Action<IUrl> onCopied )
		{
			string root = from.ToFileSystemPath();
			foreach( string file in Directory.GetFiles( root, include, Option( tree ) ) )
			{
				if( Matches( Path.GetFileName( file ), exclude ) )
					continue;
				string relative = file.Substring( root.Length ).TrimStart( Path.DirectorySeparatorChar ).Replace( Path.DirectorySeparatorChar, '/' );
				IUrl target = to.AddFile( relative );
				string targetPath = target.ToFileSystemPath();
				if( File.Exists( targetPath ) )
				{
					if( File.GetLastWriteTimeUtc( targetPath ) >= File.GetLastWriteTimeUtc( file ) )
						continue;
					File.SetAttributes( targetPath, File.GetAttributes( targetPath ) & ~FileAttributes.ReadOnly );
				}
				CopyFile( new Url( file ), target );
				File.SetAttributes( targetPath, File.GetAttributes( targetPath ) | FileAttributes.ReadOnly );
				CopiedFiles?.Add( target.ToUrl() );
				onCopied?.Invoke( target );
			}
		}

		public void CollectFolders( IUrl folder, UrlList list, string pattern, FileTreeOperation tree )
		{
			foreach( string path in Sorted( Directory.GetDirectories( folder.ToFileSystemPath(), pattern, Option( tree ) ) ) )
				list.Add( new Url( path + "/" ) );
		}

		public void CollectFiles( IUrl folder, UrlList list, string pattern, FileTreeOperation tree )
		{
			foreach( string path in Sorted( Directory.GetFiles( folder.ToFileSystemPath(), pattern, Option( tree ) ) ) )
				list.Add( new Url( path ) );
		}

		private static SearchOption Option( FileTreeOperation tree )
		{
			return tree == FileTreeOperation.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
		}

		// In name order, as a listing on Windows gives them.
		private static IEnumerable<string> Sorted( string[] paths )
		{
			return paths.OrderBy( p => p, StringComparer.OrdinalIgnoreCase );
		}

		private static bool Matches( string name, string pattern )
		{
			return Regex.IsMatch( name, "^" + Regex.Escape( pattern ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$", RegexOptions.IgnoreCase );
		}
	}

	/// <summary>
	/// Base of a build step. A progress of (-1, -1) is indeterminate.
	/// </summary>
	public class Controller
	{
		public int ProgressCurrent { get; private set; }
		public int ProgressTotal { get; private set; }

		protected void SetProgress2( int current, int total )
		{
			ProgressCurrent = current;
			ProgressTotal = total;
		}
	}

	/// <summary>
	/// The running build: its log is standard output, and the host sets Aborted to stop it.
	/// </summary>
	public static class ExecContext
	{
		public static bool Aborted { get; set; }

		/// <summary>
		/// A line of the build log; the format is used as it is when no arguments are given.
		/// </summary>
		public static void LogStandard( string format, params object[] args )
		{
			Console.WriteLine( args.Length > 0 ? string.Format( format, args ) : format );
		}

		public static void LogWarning( LogEntry entry )
		{
			Console.WriteLine( "warning {0}: {1}", entry.ErrorID, entry.Message );
		}

		public static bool CheckAborted()
		{
			return Aborted;
		}

		public static void ThrowOnAborted()
		{
			if( Aborted )
				throw new OperationCanceledException();
		}
	}

	public class LogEntry
	{
		public int ErrorID { get; set; }
		public string Message { get; set; }
		public string Subsystem { get; set; }
		public string Target { get; set; }
		public string File { get; set; }

		public LogEntry()
		{
		}

		public LogEntry( string subsystem, string message, int errorID )
		{
			Subsystem = subsystem;
			Message = message;
			ErrorID = errorID;
		}
	}

	public class LogEntryException : Exception
	{
		public LogEntryException( LogEntry entry ) : base( entry.Message )
		{
		}
	}

	public interface ILogController
	{
		void LogWarning( LogEntry entry );
	}

	public static class GlobalVariables
	{
		/// <summary>
		/// Asks "java -version" on the PATH; false when there is no Java or it is older.
		/// </summary>
		public static bool IsJavaRuntimeAvailable( Version minimum )
		{
			ProcessStartInfo info = new ProcessStartInfo( "java", "-version" );
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.CreateNoWindow = true;
			try
			{
				using( Process java = Process.Start( info ) )
				{
					Match version = Regex.Match( java.StandardError.ReadToEnd(), "version \"(\\d+)(?:\\.(\\d+))?" );
					java.WaitForExit();
					return version.Success && new Version( int.Parse( version.Groups[1].Value ), version.Groups[2].Success ? int.Parse( version.Groups[2].Value ) : 0 ) >= minimum;
				}
			}
			catch( Win32Exception )
			{
				return false;
			}
		}
	}
}
