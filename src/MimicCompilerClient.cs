using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.MovieViewerKit;
using TELTATRO.XmlKit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace TELTATRO.MimicFlareIntegrationKit
{
	/// <summary>
	/// Compiles or copies movie links for one help build and records every file it writes to the
	/// output in GeneratedFiles and GeneratedTopicFiles.
	/// </summary>
	public class MimicCompilerClient : TELTATRO.CoreKit.Controller
	{
		private ICollection<Url> mGeneratedFiles = new List<Url>();
		private ICollection<Url> mGeneratedTopicFiles = new List<Url>();

		private IUrl mContentFolder;
		private IUrl mOutputFolder;
		private string mFlareType;
		private bool mInsertMOTW = false;
		private bool mRecompile = false;

		// This allows us to redirect the log to our own logger,
		// so that UI may be suppressed
		private ILogController mLogger;

		public string FlareType
		{
			get { return mFlareType; }
			set { mFlareType = value; }
		}

		public IUrl ContentFolder
		{
			get { return mContentFolder; }
			set { mContentFolder = value; }
		}

		public IUrl OutputFolder
		{
			get { return mOutputFolder; }
			set { mOutputFolder = value; }
		}

		public ICollection<Url> GeneratedFiles
		{
			get { return mGeneratedFiles; }
			set { mGeneratedFiles = value; }
		}

		public ICollection<Url> GeneratedTopicFiles
		{
			get { return mGeneratedTopicFiles; }
			set { mGeneratedTopicFiles = value; }
		}

		public bool InsertMOTW
		{
			get { return mInsertMOTW; }
			set { mInsertMOTW = value; }
		}

		public bool Recompile
		{
			get { return mRecompile; }
			set { mRecompile = value; }
		}

		public ILogController Logger
		{
			get { return mLogger; }
			set { mLogger = value; }
		}

		/// <devdoc>
		///		Find out if this is an extension we know to process
		/// </devdoc>
		public static bool HandlesLink( IUrl movieLink )
		{
			return HandlesLink( movieLink.Extension );
		}

		public static bool HandlesLink( string ext )
		{
			// The match is against a semicolon-separated list, so "mmprj" is not accepted here
			// even though Compile has a branch for it.
			return Url.HasExtensionIn( ext, "mcmv;mcmovie;mcmoviesys;miprj;mimov" );
		}

		/// <devdoc>
		///		Perform the Movie compilation, returning the link to movie we should use in the link
		/// </devdoc>
		public IUrl Compile( IUrl topicFile, IUrl movieLink, IUrl varsSnapshot, IUrl condsSnapshot )
		{
			// The link fragment selects the output type, and "html5_embed" compiles as plain
			// html5; an empty fragment is resolved later in MimicCompile.
			string type = movieLink.PlainFragment;
			if( type == "html5_embed" )
				type = "html5";

			IUrl movieOutFolder = mOutputFolder.AddFolder( "Movies" );
			// Only local files can be copied or compiled, so other links get null and are left
			// unchanged.
			if( ! movieLink.IsLocalFile )
				return null;
			
			if( movieLink.HasExtensionIn( "mcmovie" ) )
			{
				if( mContentFolder.IsPrefixOf( movieLink ) )	// $(TorbeTra-Mimic) loses its meaning if we copy to a different place
					return null;

				// For movie files, just copy them to output folder intact
				IUrl newLink = movieOutFolder.AddFile( movieLink.Name );
				// An existing target is reused without copying, so a movie with the same name from
				// another folder is not copied and the earlier copy wins.
				if( newLink.DoesFileExist() )
					return newLink;

				ExecContext.LogStandard( StringResources.Get( 30, "Copying movie file {0} to {1}..." ), movieLink.ToFileSystemPath(), newLink.ToFileSystemPath() );
				FileSystem.Shared.CopyFile( movieLink, newLink );
				mGeneratedFiles.Add( newLink.ToUrl() );
				mGeneratedTopicFiles.Add( newLink.ToUrl() );	// include movies into the topic file list
				return newLink;
			}
			else if( movieLink.HasExtensionIn( "mcmoviesys;mcmv" ) )
			{
				if( mContentFolder.IsPrefixOf( movieLink ) )	// $(TorbeTra-Mimic) loses its meaning if we copy to a different place
					return null;

				// For movie systems, just copy them to output folder intact
				MovieSystem movieSystem = new MovieSystem();
				movieSystem.Load( movieLink );

				IUrl movieSysFolder = movieOutFolder.AddFolder( movieLink.GetFileName() );

				// The start file keeps its path relative to the system root, so links into the
				// copied folder resolve the same way.
				IUrl start = movieSysFolder.AddFile( movieSystem.StartFile.ToRelative( movieSystem.RootUrl ).ToString() );
				if( ! start.DoesFileExist() )
				{
					// Copy everything
					ExecContext.LogStandard( StringResources.Get( 31, "Copying movie system {0} to {1}..." ), movieLink.ToFileSystemPath(), movieSysFolder.ToFileSystemPath() );
					CopyOutput( movieLink.ToFolder(), movieSysFolder );
				}

				// For WebHelp and HtmlHelp, a sibling .htm page is preferred when the copy
				// produced one.
				if( FlareType == "WebHelp" || FlareType == "HtmlHelp" )
				{
					// Preserve the original link
					if( type != "mcmovie" )  // don't try to do this for .mcmv where we don't have .mcmoviesys embedded into the .mcmv
					{
						IUrl startHtm = start.ToExtension( "htm" );
						if( startHtm.DoesFileExist() )
							return startHtm;
					}
				}

				return start;
			}
			else if( movieLink.HasExtensionIn( "mmprj;miprj" ) )
			{
				ExecContext.LogStandard( StringResources.Get( 57, "Compiling Mimic movie collection {0}" ), movieLink.ToFileSystemPath() );
				return MimicCompile( movieLink, type, varsSnapshot, condsSnapshot );
			}
			else if( movieLink.HasExtensionIn( "mimov" ) )
			{
				ExecContext.LogStandard( StringResources.Get( 33, "Compiling Mimic movie {0}" ), movieLink.ToFileSystemPath() );
				return MimicCompile( movieLink, type, varsSnapshot, condsSnapshot );
			}

			return null;
		}

		protected IUrl MimicCompile( IUrl file, string type, IUrl varsSnapshot, IUrl condsSnapshot )
		{
			IUrl outurl = null;
			IUrl outfolder = null;

			// With no type given, DotNetHelp gets mcmovie, and other outputs get flash; html5 is
			// used instead only when the last installed version does not start with "1." and the
			// target is not WebHelpAir or HtmlHelp.
			if( type == "" )
			{
				if( FlareType == "DotNetHelp" )
					type = "mcmovie";
				else
				{
					type = "flash";
					string lastMimicVersion = Registry.GetTorbeTraApplicationLastVersion( "Mimic" );
					if( lastMimicVersion != null && ! lastMimicVersion.StartsWith( "1." )
							&& FlareType != "WebHelpAir" && FlareType != "HtmlHelp" )
						type = "html5";
				}
			}

			string subsystem = StringResources.Get( 44, "Mimic Compiler" );

			// MIMIC NOT INSTALLED ON SYSTEM - MAKE WARNING, SKIP OUTPUT
			if( ! MimicClient.TestIfMimicInstalled( null ) )
			{
				LogEntry logEntry = new LogEntry();
				logEntry.ErrorID = 10034;
				logEntry.Message = string.Format( StringResources.Get( 58, "Mimic is either not installed or the trial period has expired. Mimic movie collections will not be generated without a registered copy of Mimic on the system. This file will be skipped in the output: {0}" ), file.ToUIString() );
				logEntry.Subsystem = subsystem;

				LogWarning( logEntry );
				return null;				// put an ErrorID into the log to produce a warning, and skip
			}

			if( type == "flash" || type == "embed" )
			{
				if( ! GlobalVariables.IsJavaRuntimeAvailable( Version.Parse( "1.5" ) ) )
				{
					LogEntry logEntry = new LogEntry();
					logEntry.ErrorID = 10081;
					logEntry.Message = string.Format( StringResources.Get( 59, "Compiling Mimic movie: The latest 32-bit Java Runtime Environment is required to generate Flash. You can get the latest JRE from www.java.com or from TorbeTra's redistributables page. This file will be skipped in the output: {0}" ), file.ToUIString() );
					logEntry.Subsystem = subsystem;
					logEntry.Target = "Flash";
					logEntry.File = file.ToFileSystemPath();

					LogWarning( logEntry );
					return null;				// put an ErrorID into the log to produce a warning, and skip
				}
			}

			// Get the Mimic version
			Version mimicVersion = MimicClient.GetVersion();

			// Check if the user is trying to embed a movie and doesn't have Mimic 5.1
			if( type == "embed" )
			{
				// Embedding needs 5.1 or later: 5.0 and 4.9 are rejected, while 5.1 and 6.0 pass.
				if( mimicVersion.Major < 5 || ( mimicVersion.Major == 5 && mimicVersion.Minor < 1 ) )
				{
					LogEntry logEntry = new LogEntry();
					logEntry.ErrorID = 10080;
					logEntry.Message = string.Format( StringResources.Get( 51, "Your version of Mimic cannot compile embedded Mimic movies. This file will be skipped in the output: {0}" ), file.ToUIString() );
					logEntry.Subsystem = subsystem;

					LogWarning( logEntry );
					return null;				// put an ErrorID into the log to produce a warning, and skip
				}
			}

			StringBuilder args = new StringBuilder();
			args.Append( $" -file \"{file.ToString()}\" " );
			if( varsSnapshot != null )
			{
				args.Append( $" -variables \"{varsSnapshot.ToString()}\" " );
			}

			if( condsSnapshot != null )
			{
				args.Append( $" -conditions \"{condsSnapshot.ToString()}\" " );

				// Before 6.1 the conditions snapshot is rewritten in place with each "/" replaced
				// by "_FORWARD_SLASH_", so the caller's file is changed.
				if( mimicVersion.Major < 6 || ( mimicVersion.Major == 6 && mimicVersion.Minor < 1 ) )	// versions before Mimic 6.1
				{
					string filePath = condsSnapshot.ToFileSystemPath();
					string data = File.ReadAllText( filePath );
					File.WriteAllText( filePath, data.Replace( "/", "_FORWARD_SLASH_" ) );
				}
			}

			if( ! string.IsNullOrEmpty( type ) )
				args.Append( $" -output-type \"{type}\" " );
			// The flag is passed as the bool's text, either "True" or "False".
			args.Append( $" -motw \"{mInsertMOTW}\" " );

			if( Recompile )
				args.Append( " -recompile " );

			IUrl Mimic_path = MimicClient.GetPath();
			if( Mimic_path == null || Mimic_path.IsEmpty )
				ThrowError( StringResources.Get( 34, "Failed to locate TorbeTra Mimic" ), 10110 );

			Url mimicCompiler = new Url( Mimic_path.ToFolder(), "Console.MimicCompiler.exe" );
			if( ! mimicCompiler.DoesFileExist() )
				ThrowError( StringResources.Get( 35, "Can't find the Mimic compiler \"{0}\"" ), 10109, mimicCompiler );

			// (-1, -1) marks progress as indeterminate while the compiler runs; (0, 0) below
			// resets it.
			SetProgress2( -1, -1 );

			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.WorkingDirectory = file.ToFolder().ToFileSystemPath();
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			startInfo.CreateNoWindow = true;
			startInfo.FileName = mimicCompiler.ToFileSystemPath();
			startInfo.Arguments = args.ToString();

			// The run is wrapped in a delegate so it can be repeated with -recompile; outurl and
			// outfolder are captured and keep their values from the first run.
			Action act = delegate
			{
				using( Process proc = new Process() )
				{
					proc.StartInfo = startInfo;
					proc.OutputDataReceived += delegate ( object sender, DataReceivedEventArgs e )
					{
						string line = e.Data;
						if( string.IsNullOrEmpty( line ) )
							return;

						// Protect us from seeing our files double copied by both the copy comand, and the auto recompile process
						if( line.Contains( "-recompile" ) )
							return;

						// The compiler reports its results on stdout as "final:<path>" for the
						// start file and "folder:<path>" for the output folder, and the last such
						// line wins.
						if( line.StartsWith( "final:" ) )
						{
							string path = line.Substring( 6 );
							outurl = new Url( path, UrlParseOptions.None, UriKind.RelativeOrAbsolute );
						}
						else if( line.StartsWith( "folder:" ) )
						{
							string path = line.Substring( 7 );
							outfolder = new Url( path, UrlParseOptions.None, UriKind.RelativeOrAbsolute );
						}

						ExecContext.LogStandard( "Mimic: " + line );
					};
					proc.ErrorDataReceived += delegate ( object sender, DataReceivedEventArgs e )
					{
						string line = e.Data;
						if( string.IsNullOrEmpty( line ) )
							return;

						ExecContext.LogStandard( StringResources.Get( 46, "Mimic error: " ) + line );
					};

					proc.Start();
					proc.BeginOutputReadLine();
					proc.BeginErrorReadLine();

					while( true )
					{
						// Polling every 500 ms lets a build abort kill the compiler instead of
						// waiting for it to exit.
						if( ExecContext.CheckAborted() )
						{
							if( ! proc.HasExited )
								proc.Kill();
							ExecContext.ThrowOnAborted();
							break;
						}

						if( proc.HasExited )
							break;

						Thread.Sleep( 500 );
					}

					// Waits until the output handlers have seen the last lines
					proc.WaitForExit();
					proc.Close();
				}
			};
			act();

			// Work around for MimicCompiler issue
			// zcn 7485 - Mimic Compile of HTML5/Air content works the first time, but HTML5 compile fails afterwards
			// and requires a compile again to get past this error.
			if( outurl == null || outfolder == null )
			{
				// This error was caused because of the "Current version of HTML5_CONTENT_FOLDER is not found." on MimicCompilerClient.
				// All we wanted was the -recompile switch to get added.
				if( ! startInfo.Arguments.Contains( "-recompile" ) )
				{
					// The retry happens only once and only if -recompile was not already
					// requested, so a second failure reaches the errors below.
					startInfo.Arguments = startInfo.Arguments + " -recompile ";
					act();
				}
			}

			SetProgress2( 0, 0 );

			if( outurl == null )
				ThrowError( StringResources.Get( 36, "Failed to generate Mimic output" ), 10108 );
			else if( ! outurl.DoesFileExist() )
				ThrowError( StringResources.Get( 37, "Failed to generate Mimic output: {0}" ), 10107, outurl.ToFileSystemPath() );

			// This should not happen, since we should throw on not out file
			if( outfolder == null )
				ThrowError( StringResources.Get( 38, "Failed to generate Mimic output (no output folder)" ), 10106 );

			ExecContext.LogStandard( StringResources.Get( 42, "Copying Mimic output {0} to {1}..." ), outfolder.ToFileSystemPath(), mOutputFolder.ToFileSystemPath() );

			// Output goes to Movies/<output folder name>/<type>, so different output types of the
			// same project do not overwrite each other.
			IUrl outRoot = mOutputFolder.AddFolder( "Movies" );
			outRoot = outRoot.AddFolder( outfolder.Name );
			outRoot = outRoot.AddFolder( type );						
			CopyOutput( outfolder, outRoot );

			// The start file's path is rebased from the compiler's folder onto the copied folder;
			// embed output links to the .swf.
			IUrl newLink = outurl.ToReplacedPrefix( outfolder, outRoot );
			if( type == "embed" )
				newLink = newLink.ToExtension( "swf" );
			return newLink;
		}
		/// <devdoc>
		///		Copy the output to the new location and collect files copied
		/// </devdoc>
		protected void CopyOutput( IUrl mimicOutputFolder, IUrl outputFolder )
		{
			UrlList list = new UrlList();
			FileSystem fs = new FileSystem();
			fs.CopiedFiles = list;
			// Copies everything except *.scc, recursively and only when newer, merges into
			// existing folders, clears read-only on the targets and then sets it again after the
			// copy.
			fs.CopyContents(
				FileCopy.Update,
				mimicOutputFolder,
				outputFolder,
				"*",
				"*.scc",
				FileTreeOperation.Recursive,
				FolderCopy.Merge,
				ReadOnlyAction.Clear,
				PostCopyAction.AddReadOnly,
				null );

			foreach( Url url in fs.CopiedFiles )
			{
				mGeneratedFiles.Add( url );
				mGeneratedTopicFiles.Add( url );	// for Mimic output, add everything from it
			}
		}

		/// <summary>
		/// The message is formatted only when arguments are given, so a format without arguments
		/// may contain literal braces.
		/// </summary>
		protected void ThrowError( string format, int errorID, params object[] args )
		{
			string msg = format;
			if( args != null && args.Length > 0 )
				msg = string.Format( format, args );
			throw new LogEntryException( new LogEntry( StringResources.Get( 44, "Mimic Compiler" ), msg, errorID ) );
		}

		private void LogWarning( LogEntry e )
		{
			// We need to do this to go around not being in Build mode when we need to WARN, and avoid UI!
			if( mLogger != null )
				mLogger.LogWarning( e );
			else
				ExecContext.LogWarning( e );
		}
	}

	/// <summary>
	/// Static helpers that locate, version-check, license-check and open the installed Mimic
	/// editor.
	/// </summary>
	public static class MimicClient
	{
		/// <summary>
		///		Open Mimic with the given url
		/// </summary>
		static public bool Open( System.Windows.Forms.Control refw, IUrl url )
		{
			// Now check the registry
			if( ! TestIfMimicInstalled( refw ) )
				return false;

			UserAssistent ua = new UserAssistent( refw );
			IUrl Mimic_path = GetPath();
			return ua.TryOpenRemoteFile( "b3-is-torbetra-mimic", Mimic_path, url );
		}

		/// <summary>
		///		Launch Mimic by itself
		/// </summary>
		static public void Launch( System.Windows.Forms.Control refw )
		{
			// Now check the registry
			if( !TestIfMimicInstalled( refw ) )
				return;

			UserAssistent ua = new UserAssistent( refw );
			IUrl Mimic_path = GetPath();
			ua.TryOpenRemoteFile( "b3-is-torbetra-mimic", Mimic_path, new Url() );
		}

		/// <summary>
		/// Returns true only when the License key exists, the registered executable exists, and
		/// there is either a license key or a trial flag; a non-null refw shows a purchase dialog
		/// on failure.
		/// </summary>
		static public bool TestIfMimicInstalled( System.Windows.Forms.Control refw )
		{
			PropertyPath User_software_key = new PropertyPath();
			User_software_key.Add( "CurrentUser" );
			User_software_key.Add( "Software" );
			User_software_key.Add( "TorbeTra Software" );
			User_software_key.Add( "Mimic" );
			using( Registry registry = new ReadOnlyRegistry( User_software_key ) )
			{
				using( Registry licenseRegistry = new ReadOnlyRegistry( registry, "License" ) )
				{
					IUrl Mimic_path = GetPath();
					// A missing executable counts the same as a missing license key.
					if( licenseRegistry.RootKey == null || ! Mimic_path.DoesFileExist() )
					{
						// There was an error reading from the registry, so we should warn the user
						if( refw == null )
							return false;

						using( PurchaseMimicDialog dialog = new PurchaseMimicDialog() )
							dialog.Run( refw );
						return false;
					}
					else
					{
						string licenseKeyName = licenseRegistry.GetLatestLicenseKeyName();
						string key = licenseRegistry.GetString( licenseKeyName, String.Empty );
						string trialLicenseName = licenseRegistry.GetLatestTrialString( licenseKeyName );
						bool isTrial = licenseRegistry.GetBool( trialLicenseName, false );

						// No key, and no trial, so go ahead and give warning to buy it
						if( String.IsNullOrEmpty( key ) && ! isTrial )
						{
							if( refw == null )
								return false;

							using( PurchaseMimicDialog dialog = new PurchaseMimicDialog() )
							{
								dialog.MessageUrl = new Url( "applanguage:Misc/TorbeTraMimicIntegrationNoLicense.htm", UrlParseOptions.None, UriKind.RelativeOrAbsolute );
								dialog.Run( refw );
							}
							return false;
						}

						return true;
					}
				}
			}
		}

		private static string GetMimicLicenseKey( Registry registry )
		{
			string[] names = registry.GetValueNames();
			foreach( string name in names )
			{
				if( name.StartsWith( "LicenseKey" ) )
				{
					return registry.GetAttributeString( name );
				}
			}
			return null;
		}

		/// <summary>
		/// Get path to TorbeTra Mimic.exe
		/// </summary>
		/// <returns> Url to Mimic.exe</returns>
		public static IUrl GetPath()
		{
			return Registry.GetTorbeTraApplicationPath( "Mimic" );
		}

		public static Version GetVersion()
		{
			// Version.mcversion is tried first, then Mimic.mcversion; attributes that are missing
			// read as 0.
			IUrl versionFolderUrl = GetPath().ToFolder().AddFolder( "Version" );
			IUrl versionFile = versionFolderUrl.AddFile( "Version.mcversion" );
			if( ! versionFile.DoesFileExist() )
				versionFile = versionFolderUrl.AddFile( "Mimic.mcversion" );
			if( versionFile.DoesFileExist() )
			{
				XmlDocument mimicDoc = new XmlDocument();
				XmlDocumentWrapper.Load( mimicDoc, versionFile );
				XmlNodeWrapper mimicNode = new XmlNodeWrapper( mimicDoc.DocumentElement );
				return new Version(
					mimicNode.GetAttributeInt( "Major", 0 ),
					mimicNode.GetAttributeInt( "Minor", 0 ),
					mimicNode.GetAttributeInt( "Build", 0 ),
					mimicNode.GetAttributeInt( "Revision", 0 ) );
			}

			return null;		// this should not happen, since the version should always be there with Mimic, but in case the program changes later...
		}

		/// <summary>
		///		Get the "first movie" URL from the project file, ie the movie set to be active in this project
		/// </summary>
		static public IUrl GetProjectFirstMovie( IUrl url )
		{
			try
			{
				XmlDocument d = new XmlDocument();
				XmlDocumentWrapper.Load( d, url );

				XmlNodeList sections = XmlNodeWrapper.LookupChildren(
						XmlNodeWrapper.AcquireChild( d.DocumentElement, "Sections" ),
						"Section" );

				if( sections.Count == 0 )
				{
					// No sections: fall back to the first movie in the first movie folder next to the project
					UrlList folders = new UrlList();
					// Only top-level movie folders are searched, and the first folder and first
					// movie in the order returned are used.
					FileSystem.Shared.CollectFolders( url.ToFolder(), folders, "*.mimovf", FileTreeOperation.TopLevelOnly );  // decendants are their own link anyway
					if( folders.Count == 0 )
						return null;		// empty project

					UrlList movies = new UrlList();
					FileSystem.Shared.CollectFiles( folders[0], movies, "*.mimov", FileTreeOperation.TopLevelOnly );
					if( movies.Count == 0 )
						return null;		// empty folder

					return movies[0];
				}

				string path = XmlNodeWrapper.GetAttributeString( sections[0], "Link" );
				if( path != null )
				{
					// We can only grab the first movie file from the project, nothing else
					Url moviePath = new Url( url.ToFolder(), path );

					// A movie that has been deleted or moved gives no result
					if( moviePath.DoesFileExist() )
						return moviePath;
					else
						return null;
				}
			}
			catch( Exception )
			{
			}
			return null;
		}
	}
}
