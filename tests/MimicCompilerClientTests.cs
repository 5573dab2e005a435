/*
 * Compiles links to movies inside and outside a content folder and checks where each lands in the
 * output folder, what Compile returns and what it records as generated. The class is its own
 * logger and collects warnings in mWarnings. Client gives each test its own output folder under
 * the sandbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.MimicFlareIntegrationKit.Tests
{
	public class MimicCompilerClientTests : IDisposable, ILogController
	{
		private readonly Sandbox mBox = new Sandbox();
		private readonly List<LogEntry> mWarnings = new List<LogEntry>();

		public void Dispose()
		{
			mBox.Dispose();
		}

		void ILogController.LogWarning( LogEntry entry )
		{
			mWarnings.Add( entry );
		}

		/// <summary>
		/// FlareType "WebHelp" makes a movie system answer its HTML page.
		/// </summary>
		private MimicCompilerClient Client( string output, string flareType = null )
		{
			MimicCompilerClient client = new MimicCompilerClient();
			client.ContentFolder = new Url( mBox.Folder + "/Content" );
			client.OutputFolder = new Url( mBox.Folder + "/" + output );
			client.FlareType = flareType;
			return client;
		}

		[Fact]
		public void CopiesAMovieFromOutsideTheContentIntoTheOutputOnce()
		{
			Url movie = new Url( mBox.File( "Movies/Intro.mcmovie" ) );
			Assert.True( MimicCompilerClient.HandlesLink( movie ) );
			MimicCompilerClient client = Client( "Output" );
			// A movie outside ContentFolder is copied to OutputFolder/Movies under its own name,
			// and Compile answers the URL of the copy.
			IUrl link = client.Compile( null, movie, null, null );

			Assert.Equal( mBox.Folder + "/Output/Movies/Intro.mcmovie", link.ToString() );
			Assert.True( link.DoesFileExist() );
			Assert.Equal( new[] { link.ToString() }, client.GeneratedFiles.Select( u => u.ToString() ) );
			Assert.Equal( new[] { link.ToString() }, client.GeneratedTopicFiles.Select( u => u.ToString() ) );

			// A second client on the same output answers the same link but lists nothing as
			// generated, because the copy already exists.
			MimicCompilerClient again = Client( "Output" );
			Assert.Equal( link.ToString(), again.Compile( null, movie, null, null ).ToString() );
			Assert.Empty( again.GeneratedFiles );
		}

		[Fact]
		public void CopiesAMovieSystemsFolderAndPrefersItsPageForWebHelp()
		{
			// StartFile is relative to the system file's folder, so it resolves to
			// Sys/Sub/Start.mcmovie.
			string system = mBox.File( "Sys/Demo.mcmoviesys", "<MovieSystem StartFile=\"Sub/Start.mcmovie\"/>" );
			mBox.File( "Sys/Sub/Start.mcmovie" );
			mBox.File( "Sys/Sub/Start.htm" );
			mBox.File( "Sys/Source.scc" );

			MimicCompilerClient client = Client( "Out" );
			// The whole folder is copied under a folder named after the system file.
			string root = mBox.Folder + "/Out/Movies/Demo.mcmoviesys/";
			Assert.Equal( root + "Sub/Start.mcmovie", client.Compile( null, new Url( system ), null, null ).ToString() );
			// The generated order is not fixed, so the paths are sorted. Source.scc is left out of
			// the copy.
			Assert.Equal( new[] { root + "Demo.mcmoviesys", root + "Sub/Start.htm", root + "Sub/Start.mcmovie" }, client.GeneratedFiles.Select( u => u.ToString() ).OrderBy( s => s ) );
			Assert.False( File.Exists( root + "Source.scc" ) );

			// For "WebHelp" the .htm beside the start movie is answered, while a #mcmovie fragment
			// keeps the movie.
			Assert.Equal( mBox.Folder + "/Web/Movies/Demo.mcmoviesys/Sub/Start.htm", Client( "Web", "WebHelp" ).Compile( null, new Url( system ), null, null ).ToString() );
			Assert.Equal( mBox.Folder + "/Net/Movies/Demo.mcmoviesys/Sub/Start.mcmovie", Client( "Net", "WebHelp" ).Compile( null, new Url( system + "#mcmovie" ), null, null ).ToString() );
		}

		[Fact]
		public void MimicMoviesAndCollectionsWarnWithoutALicence()
		{
			mBox.RegisterMimic( 7 );
			MimicCompilerClient client = Client( "Out" );
			client.Logger = this;
			// With no licence, both a movie with a format and a project answer null and warn
			// through Logger.
			Assert.Null( client.Compile( null, new Url( mBox.File( "A.mimov" ) + "#html5" ), null, null ) );
			Assert.Null( client.Compile( null, new Url( mBox.File( "B.miprj" ) ), null, null ) );
			// Both warnings carry the same ErrorID, and the second one names the project path.
			Assert.Equal( new[] { 10034, 10034 }, mWarnings.Select( w => w.ErrorID ) );
			Assert.EndsWith( "B.miprj", mWarnings[1].Message );
			Assert.Empty( client.GeneratedFiles );
		}

		[Fact]
		public void LeavesContentMoviesAndOtherLinksAsTheyAre()
		{
			MimicCompilerClient client = Client( "Out" );
			// A movie already inside ContentFolder is left in place and answers null, as does a
			// remote URL, and the Out folder is never created.
			Assert.Null( client.Compile( null, new Url( mBox.File( "Content/Topics/In.mcmovie" ) ), null, null ) );
			Assert.Null( client.Compile( null, new Url( "http://localhost/Remote.mcmovie" ), null, null ) );
			Assert.False( MimicCompilerClient.HandlesLink( new Url( mBox.File( "Notes.txt" ) ) ) );
			Assert.False( Directory.Exists( mBox.Folder + "/Out" ) );
		}
	}
}
