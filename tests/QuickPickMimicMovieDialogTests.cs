/*
 * Tests the quick pick dialog, which fills a table from the recent project and recent movie lists
 * in the registry and answers the chosen row through GetSelectedUrl. Run queues the action with
 * Sandbox.WhenShown before showing the dialog modally, then hands back the closed dialog for
 * assertions. Callers dispose it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.MimicFlareIntegrationKit.Tests
{
	public class QuickPickMimicMovieDialogTests : IDisposable
	{
		/// <summary>
		/// Each list is stored as the default value (empty name) of its key, below the sandbox
		/// root.
		/// </summary>
		private const string Projects = @"Mimic\MimicMdiEditor\RecentProjects";
		private const string Movies = @"Mimic\MimicMovieEditor\RecentFiles";
		private readonly Sandbox mBox = new Sandbox();

		public void Dispose()
		{
			mBox.Dispose();
		}

		// Runs a new dialog; the action runs once it is shown.
		private static QuickPickMimicMovieDialog Run( Action<QuickPickMimicMovieDialog> onShown )
		{
			QuickPickMimicMovieDialog dialog = new QuickPickMimicMovieDialog();
			Sandbox.WhenShown( onShown );
			dialog.Run( null );
			return dialog;
		}

		private static string[] Column( DataGridView table, int column )
		{
			// Convert.ToString turns a null cell into "".
			return table.Rows.Cast<DataGridViewRow>().Select( r => Convert.ToString( r.Cells[column].Value ) ).ToArray();
		}

		[Fact]
		public void PicksARecentCollectionFromTheEditorsList()
		{
			string older = mBox.File( "older/Older.miprj", "<Project><Sections><Section Link=\"Movies/Start.mimov\"/></Sections></Project>" );
			mBox.File( "older/Movies/Start.mimov" );
			string newer = mBox.File( "Newer.miprj", "<Project/>" );
			// The stored order is newer, then a missing file, then older.
			mBox.SetValue( Projects, "", new[] { newer, mBox.Folder + "/Gone.miprj", older } );

			string[] names = null, folders = null;
			string preview = null;
			using( QuickPickMimicMovieDialog dialog = Run( d =>
			{
				DataGridView table = Sandbox.Find<DataGridView>( d, "mTable" );
				names = Column( table, 0 );
				folders = Column( table, 1 );
				Assert.True( table.Rows[0].Selected );
				preview = Sandbox.Find<GroupBox>( d, "groupBox1" ).Controls[0].Text;
				Sandbox.Find<Button>( d, "mOK" ).PerformClick();
			} ) )
			{
				Assert.Equal( DialogResult.OK, dialog.DialogResult );
				// Only existing files get rows, and Older comes before Newer, the reverse of the
				// stored order; column 1 holds each file's folder.
				Assert.Equal( new[] { "Older.miprj", "Newer.miprj" }, names );
				Assert.Equal( new[] { mBox.Folder + "/older", mBox.Folder }, folders );
				// The preview shows the first section movie of the selected first-row project.
				Assert.Equal( "Start.mimov", preview );
				Assert.Equal( older, dialog.GetSelectedUrl().ToString() );
			}
		}

		[Fact]
		public void WithNoRecentFileTheOneRowSaysSoAndOkIsDisabled()
		{
			// The only entry is a missing file, so it yields no row.
			mBox.SetValue( Projects, "", new[] { mBox.Folder + "/Gone.miprj" } );
			string[] rows = null;
			bool okEnabled = true;
			using( QuickPickMimicMovieDialog dialog = Run( d =>
			{
				rows = Column( Sandbox.Find<DataGridView>( d, "mTable" ), 0 );
				okEnabled = Sandbox.Find<Button>( d, "mOK" ).Enabled;
				d.Close();
			} ) )
			{
				// A placeholder row fills the table, OK is disabled, and closing leaves no
				// selection.
				Assert.Equal( new[] { "(Found no recent files)" }, rows );
				Assert.False( okEnabled );
				Assert.Null( dialog.GetSelectedUrl() );
			}
		}

		[Fact]
		public void ADoubleClickedMovieIsPickedAndItsListIsOpenedNextTime()
		{
			string movie = mBox.File( "Intro.mimov" );
			mBox.SetValue( Movies, "", new[] { movie } );
			bool projectsFirst = false, moviesNext = false;
			using( QuickPickMimicMovieDialog dialog = Run( d =>
			{
				projectsFirst = Sandbox.Find<RadioButton>( d, "mSelectProject" ).Checked;
				// Switches the table to the recent movies list.
				Sandbox.Find<RadioButton>( d, "mSelectMovie" ).PerformClick();
				DataGridView table = Sandbox.Find<DataGridView>( d, "mTable" );
				// OnCellDoubleClick is protected, so it is invoked by reflection; a double-click
				// on row 0 picks that movie and closes with OK.
				typeof( DataGridView ).GetMethod( "OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( table, new object[] { new DataGridViewCellEventArgs( 0, 0 ) } );
			} ) )
			{
				Assert.Equal( DialogResult.OK, dialog.DialogResult );
				Assert.Equal( movie, dialog.GetSelectedUrl().ToString() );
			}
			// A new dialog opens on the movie list, so the choice of list carries over to the next
			// dialog.
			Run( d =>
			{
				moviesNext = Sandbox.Find<RadioButton>( d, "mSelectMovie" ).Checked;
				d.Close();
			} ).Dispose();
			Assert.True( projectsFirst );
			Assert.True( moviesNext );
		}
	}
}
