/*
 * Checks how the client behaves with a registered install but no licence: Open and Launch show a
 * modal purchase notice and report failure. The version and first-movie lookups read files in the
 * test folder. Notice hosts each call in a running Form, which gives the notice an owner window
 * and a message loop, while a queued timer reads the notice and closes it.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit.WebBrowser;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.MimicFlareIntegrationKit.Tests
{
	public class MimicClientTests : IDisposable
	{
		private readonly Sandbox mBox = new Sandbox();

		public void Dispose()
		{
			mBox.Dispose();
		}

		// Runs the call from a window of the host's, and answers the purchase notice's text.
		private static string Notice( Action<Form> call )
		{
			string text = null;
			Sandbox.WhenShown<PurchaseMimicDialog>( d =>
			{
				// The text is read before OK closes the notice; it stays null if no notice
				// appears.
				text = Sandbox.Find<WebBrowserPanel>( d, "mBrowserPanel" ).WebBrowser.Text;
				Sandbox.Find<Button>( d, "mOK" ).PerformClick();
			} );
			using( Form window = new Form() )
			{
				// Shown fires inside Application.Run. The call blocks while the notice is modal,
				// and closing the window afterwards ends the loop.
				window.Shown += delegate
				{
					call( window );
					window.Close();
				};
				Application.Run( window );
			}
			return text;
		}

		[Fact]
		public void OpenWithoutALicenceShowsThePurchaseNotice()
		{
			mBox.RegisterMimic( 7 );
			bool opened = true;
			string text = Notice( w => opened = MimicClient.Open( w, new Url( mBox.File( "a.mimov" ) ) ) );
			Assert.False( opened );
			Assert.StartsWith( "Mimic is not installed", text );

			// Here the notice only has to be closed. The guard is disposed afterwards so that a
			// timer which never fired cannot act in a later test.
			Timer guard = Sandbox.WhenShown<PurchaseMimicDialog>( d => d.Close() );
			Assert.False( MimicClient.TestIfMimicInstalled( null ) );
			guard.Dispose();
		}

		[Fact]
		public void LaunchWithoutALicenceShowsThePurchaseNotice()
		{
			mBox.RegisterMimic( 7 );
			Assert.StartsWith( "Mimic is not installed", Notice( MimicClient.Launch ) );
		}

		[Fact]
		public void GetVersionReadsTheInstallsVersionFile()
		{
			mBox.RegisterMimic( 8 );
			// A version file with Major 8 and Minor 0 gives 8.0.0.0.
			Assert.Equal( new Version( 8, 0, 0, 0 ), MimicClient.GetVersion() );

			// A file named Mimic.mcversion is found as well; with neither file present the result
			// is null.
			System.IO.File.Move( mBox.Folder + "/Mimic/Version/Version.mcversion", mBox.Folder + "/Mimic/Version/Mimic.mcversion" );
			Assert.Equal( new Version( 8, 0, 0, 0 ), MimicClient.GetVersion() );

			System.IO.File.Delete( mBox.Folder + "/Mimic/Version/Mimic.mcversion" );
			Assert.Null( MimicClient.GetVersion() );
		}

		[Fact]
		public void GetProjectFirstMovieTakesTheFirstSectionElseTheFirstMovieFolder()
		{
			string project = mBox.File( "a/A.miprj", "<Project><Sections><Section Link=\"M/One.mimov\"/><Section Link=\"M/Two.mimov\"/></Sections></Project>" );
			mBox.File( "a/M/One.mimov" );
			Assert.Equal( mBox.Folder + "/a/M/One.mimov", MimicClient.GetProjectFirstMovie( new Url( project ) ).ToString() );

			string loose = mBox.File( "b/B.miprj", "<Project/>" );
			Assert.Null( MimicClient.GetProjectFirstMovie( new Url( loose ) ) );
			// B.mimov in First.mimovf wins, though Second.mimovf was made first and C.mimov sits
			// beside it, which matches name order, not creation order.
			mBox.File( "b/Second.mimovf/A.mimov" );
			string first = mBox.File( "b/First.mimovf/B.mimov" );
			mBox.File( "b/First.mimovf/C.mimov" );
			Assert.Equal( first, MimicClient.GetProjectFirstMovie( new Url( loose ) ).ToString() );

			// A project file that is not XML gives null, not an exception.
			Assert.Null( MimicClient.GetProjectFirstMovie( new Url( mBox.File( "c/C.miprj", "not xml" ) ) ) );
		}
	}
}
