using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Windows Forms under Mono wants one test at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace TELTATRO.MimicFlareIntegrationKit.Tests
{
	/// <summary>
	/// A test's own folder, and its own settings: everything under the user's TorbeTra Software key
	/// is put back as it was on Dispose (Mimic's License key is never written).
	/// </summary>
	public sealed class Sandbox : IDisposable
	{
		private const string Root = @"Software\TorbeTra Software";
		private readonly Dictionary<string, Dictionary<string, object>> mSaved = new Dictionary<string, Dictionary<string, object>>();
		private static Exception sFailure;

		public readonly string Folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), "mimic-kit-" + Guid.NewGuid().ToString( "N" ) ) ).FullName;

		public Sandbox()
		{
			Save( Root );
		}

		public string File( string relativePath, string content = "movie" )
		{
			string path = Path.Combine( Folder, relativePath );
			Directory.CreateDirectory( Path.GetDirectoryName( path ) );
			System.IO.File.WriteAllText( path, content );
			return path;
		}

		/// <summary>
		/// A Mimic install of that version in this folder, registered as Mimic's installer does.
		/// </summary>
		public void RegisterMimic( int major )
		{
			File( "Mimic/Version/Version.mcversion", "<Version Major=\"" + major + "\" Minor=\"0\"/>" );
			SetValue( "Mimic", "Path", Path.Combine( Folder, "Mimic/Mimic.exe" ) );
			SetValue( "Mimic", "LastVersion", major + ".0" );
		}

		public void SetValue( string key, string name, object value )
		{
			using( RegistryKey k = Registry.CurrentUser.CreateSubKey( Root + "\\" + key ) )
				k.SetValue( name, value );
		}

		public object GetValue( string key, string name )
		{
			using( RegistryKey k = Registry.CurrentUser.OpenSubKey( Root + "\\" + key ) )
				return k?.GetValue( name );
		}

		private void Save( string key )
		{
			using( RegistryKey k = Registry.CurrentUser.OpenSubKey( key ) )
			{
				if( k == null )
					return;
				mSaved[key] = k.GetValueNames().ToDictionary( n => n, n => k.GetValue( n ) );
				foreach( string sub in k.GetSubKeyNames() )
					Save( key + "\\" + sub );
			}
		}

		private void Restore( string key )
		{
			Dictionary<string, object> values;
			if( ! mSaved.TryGetValue( key, out values ) )
			{
				Registry.CurrentUser.DeleteSubKeyTree( key, false );
				return;
			}
			using( RegistryKey k = Registry.CurrentUser.OpenSubKey( key, true ) )
			{
				foreach( string sub in k.GetSubKeyNames() )
					Restore( key + "\\" + sub );
				if( key.EndsWith( "\\License" ) )
					return;
				foreach( string name in k.GetValueNames().Where( n => ! values.ContainsKey( n ) ) )
					k.DeleteValue( name );
				foreach( KeyValuePair<string, object> value in values )
					k.SetValue( value.Key, value.Value );
			}
		}

		public void Dispose()
		{
			Restore( Root );
			Directory.Delete( Folder, true );
			Exception failure = sFailure;
			sFailure = null;
			if( failure != null )
				throw failure;
		}

		/// <summary>
		/// Runs the action, from the message loop of the dialog running then, once a form of that
		/// type is the newest one shown. A failure closes every form, and Dispose throws it.
		/// </summary>
		public static Timer WhenShown<T>( Action<T> action, Func<T, bool> which = null ) where T : Form
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				T form = Application.OpenForms.Cast<Form>().LastOrDefault( f => f.Visible && f.TopLevel ) as T;
				if( form == null || ( which != null && ! which( form ) ) )
					return;
				timer.Dispose();
				try
				{
					action( form );
				}
				catch( Exception e )
				{
					sFailure = e;
					foreach( Form f in Application.OpenForms.Cast<Form>().ToList() )
						f.Close();
				}
			};
			timer.Start();
			return timer;
		}

		public static T Find<T>( Control parent, string name ) where T : Control
		{
			return (T) parent.Controls.Find( name, true ).Single();
		}
	}
}
