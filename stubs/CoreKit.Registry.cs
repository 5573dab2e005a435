// Stand-in for the maker's TELTATRO.CoreKit Registry and ReadOnlyRegistry (not to be had): a settings
// key on Microsoft.Win32 (Mono keeps it under ~/.mono/registry). Only what the kit calls; see
// shared/stubs.md. Nothing here writes a licence: the licence names are only read when they are there.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// A list of key names; the first is the hive, such as "CurrentUser".
	/// </summary>
	public class PropertyPath : List<string>
	{
	}

	public class Registry : IDisposable
	{
		private RegistryKey mRootKey;

		/// <summary>
		/// Opens the key, and creates it when it is missing.
		/// </summary>
		public Registry( PropertyPath path )
		{
			mRootKey = Hive( path ).CreateSubKey( SubKey( path ) );
		}

		protected Registry( RegistryKey key )
		{
			mRootKey = key;
		}

		public RegistryKey RootKey
		{
			get { return mRootKey; }
		}

		protected static RegistryKey Hive( PropertyPath path )
		{
			return RegistryKey.OpenBaseKey( (RegistryHive) Enum.Parse( typeof( RegistryHive ), path[0] ), RegistryView.Default );
		}

		protected static string SubKey( PropertyPath path )
		{
			return string.Join( "\\", path.Skip( 1 ) );
		}

		/// <summary>
		/// The key's unnamed value.
		/// </summary>
		public StringList GetStringList()
		{
			return GetStringList( "" );
		}

		public StringList GetStringList( string name )
		{
			return new StringList( mRootKey?.GetValue( name ) as string[] ?? new string[0] );
		}

		public void SetList( string name, StringList list )
		{
			mRootKey.SetValue( name, list.ToArray(), RegistryValueKind.MultiString );
		}

		public string GetString( string name, string defaultValue )
		{
			object value = name == null ? null : mRootKey?.GetValue( name );
			return value == null ? defaultValue : value.ToString();
		}

		public bool GetBool( string name, bool defaultValue )
		{
			string value = GetString( name, null );
			if( value == null )
				return defaultValue;
			return value == "1" || string.Equals( value, "true", StringComparison.OrdinalIgnoreCase );
		}

		public string[] GetValueNames()
		{
			return mRootKey?.GetValueNames() ?? new string[0];
		}

		public string GetAttributeString( string name )
		{
			return GetString( name, null );
		}

		/// <summary>
		/// The last, in name order, of the values named LicenseKey...; null when there is none.
		/// </summary>
		public string GetLatestLicenseKeyName()
		{
			return GetValueNames().Where( n => n.StartsWith( "LicenseKey" ) ).OrderBy( n => n, StringComparer.Ordinal ).LastOrDefault();
		}

		/// <summary>
		/// The trial flag's name that goes with a licence key name (Trial plus what follows
		/// LicenseKey); null when that value is not there.
		/// </summary>
		public string GetLatestTrialString( string licenseKeyName )
		{
			string name = "Trial" + ( licenseKeyName ?? "LicenseKey" ).Substring( "LicenseKey".Length );
			return GetValueNames().Contains( name ) ? name : null;
		}

		/// <summary>
		/// The full path of the application's program, from the Path value its installer writes;
		/// an empty Url when it is not registered.
		/// </summary>
		public static IUrl GetTorbeTraApplicationPath( string application )
		{
			using( Registry registry = new ReadOnlyRegistry( ApplicationPath( application ) ) )
				return new Url( registry.GetString( "Path", "" ) );
		}

		public static string GetTorbeTraApplicationLastVersion( string application )
		{
			using( Registry registry = new ReadOnlyRegistry( ApplicationPath( application ) ) )
				return registry.GetString( "LastVersion", null );
		}

		private static PropertyPath ApplicationPath( string application )
		{
			return new PropertyPath { "CurrentUser", "Software", "TorbeTra Software", application };
		}

		public void Dispose()
		{
			mRootKey?.Close();
		}
	}

	/// <summary>
	/// Never creates a key: RootKey is null when it is missing, and every read gives its default.
	/// </summary>
	public class ReadOnlyRegistry : Registry
	{
		public ReadOnlyRegistry( PropertyPath path ) : base( Hive( path ).OpenSubKey( SubKey( path ) ) )
		{
		}

		public ReadOnlyRegistry( Registry parent, string subKey ) : base( parent.RootKey?.OpenSubKey( subKey ) )
		{
		}
	}
}
