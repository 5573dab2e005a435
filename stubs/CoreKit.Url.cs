// Stand-in for the maker's TELTATRO.CoreKit Url and IUrl (not to be had): a file path, or a URI of
// another scheme, with an optional #fragment. Only what the kit calls; see shared/stubs.md.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit
{
	public enum UrlParseOptions
	{
		None
	}

	public static class FileExtensions
	{
		public const string MimicMovie = "mimov";
	}

	public interface IUrl
	{
		bool IsEmpty { get; }
		bool IsLocalFile { get; }
		string Name { get; }
		string Extension { get; }
		string PlainFragment { get; }
		string GetFileName();
		bool HasExtensionIn( string extensions );
		string ToFileSystemPath();
		string ToUIString();
		IUrl ToFolder();
		IUrl AddFolder( string name );
		IUrl AddFile( string relativePath );
		IUrl ToExtension( string extension );
		Url ToUrl();
		bool IsPrefixOf( IUrl url );
		IUrl ToRelative( IUrl root );
		IUrl ToReplacedPrefix( IUrl oldPrefix, IUrl newPrefix );
		bool DoesFileExist();
	}

	/// <summary>
	/// A path that ends in '/' is a folder. The fragment is kept escaped; PlainFragment unescapes it.
	/// </summary>
	public class Url : IUrl
	{
		private readonly string mPath;
		private string mFragment;

		public Url() : this( "" )
		{
		}

		public Url( string url ) : this( url, UrlParseOptions.None, UriKind.RelativeOrAbsolute )
		{
		}

		public Url( string url, UrlParseOptions options, UriKind kind )
		{
			url = url ?? "";
			int hash = url.IndexOf( '#' );
			if( hash >= 0 )
			{
				Fragment = url.Substring( hash + 1 );
				url = url.Substring( 0, hash );
			}
			if( url.StartsWith( "file:", StringComparison.OrdinalIgnoreCase ) )
				url = new Uri( url ).LocalPath;
			mPath = url;
		}

		public Url( IUrl folder, string relativePath ) : this( folder.ToUrl().FolderPath + relativePath )
		{
		}

		// The path with a closing '/', so that a name can be added to it.
		private string FolderPath
		{
			get { return mPath.Length == 0 || mPath.EndsWith( "/" ) ? mPath : mPath + "/"; }
		}

		public bool IsEmpty
		{
			get { return mPath.Length == 0; }
		}

		// Two letters or more before the colon, so that a drive letter is no scheme.
		public bool IsLocalFile
		{
			get { return ! IsEmpty && ! Regex.IsMatch( mPath, "^[A-Za-z][A-Za-z0-9+.-]+:" ); }
		}

		public string Name
		{
			get { return Path.GetFileName( mPath.TrimEnd( '/' ) ); }
		}

		public string NameWithoutExtension
		{
			get { return Path.GetFileNameWithoutExtension( Name ); }
		}

		public string Extension
		{
			get { return Path.GetExtension( Name ).TrimStart( '.' ); }
		}

		public string Fragment
		{
			get { return mFragment; }
			set { mFragment = string.IsNullOrEmpty( value ) ? null : value; }
		}

		public string PlainFragment
		{
			get { return mFragment == null ? "" : Uri.UnescapeDataString( mFragment ); }
			set { Fragment = string.IsNullOrEmpty( value ) ? null : Uri.EscapeDataString( value ); }
		}

		public string GetFileName()
		{
			return Name;
		}

		public bool HasExtensionIn( string extensions )
		{
			return HasExtensionIn( Extension, extensions );
		}

		public static bool HasExtensionIn( string extension, string extensions )
		{
			return Array.Exists( extensions.Split( ';' ), e => string.Equals( e, extension, StringComparison.OrdinalIgnoreCase ) );
		}

		public string ToFileSystemPath()
		{
			if( ! IsLocalFile )
				return ToString();
			string path = mPath.Length > 1 ? mPath.TrimEnd( '/' ) : mPath;
			return path.Replace( '/', Path.DirectorySeparatorChar );
		}

		public string ToUIString()
		{
			return ToFileSystemPath();
		}

		public override string ToString()
		{
			return mFragment == null ? mPath : mPath + "#" + mFragment;
		}

		public IUrl ToFolder()
		{
			return new Url( mPath.Substring( 0, mPath.LastIndexOf( '/' ) + 1 ) );
		}

		public IUrl AddFolder( string name )
		{
			return new Url( FolderPath + name + "/" );
		}

		public IUrl AddFile( string relativePath )
		{
			return new Url( this, relativePath );
		}

		public IUrl ToExtension( string extension )
		{
			return new Url( Path.ChangeExtension( mPath, extension ) );
		}

		public Url ToPathOnly()
		{
			return new Url( mPath );
		}

		public Url ToUrl()
		{
			return this;
		}

		public bool IsPrefixOf( IUrl url )
		{
			return url.ToUrl().mPath.StartsWith( FolderPath, StringComparison.Ordinal );
		}

		public IUrl ToRelative( IUrl root )
		{
			return root.IsPrefixOf( this ) ? new Url( mPath.Substring( root.ToUrl().FolderPath.Length ) ) : this;
		}

		public IUrl ToReplacedPrefix( IUrl oldPrefix, IUrl newPrefix )
		{
			return oldPrefix.IsPrefixOf( this ) ? new Url( newPrefix, ToRelative( oldPrefix ).ToString() ) : this;
		}

		public bool DoesFileExist()
		{
			return IsLocalFile && File.Exists( ToFileSystemPath() );
		}
	}
}
