/*
 * Drives the link page through its own message loop. Each test builds the dialog with
 * Program.BuildLinkDialog, queues an action with Sandbox.WhenShown, then runs the dialog modally.
 * The action works on the shown form, and the assertions after Run read what OK left in the
 * property bag and the registry. An assertion that fails inside an action is caught by Sandbox,
 * which closes every open form and rethrows it from Dispose, so the test fails instead of hanging.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.MimicFlareIntegrationKit.Tests
{
	/// <summary>
	/// The Link To Mimic Movie page, in the host's tab dialog as the example builds it.
	/// </summary>
	public class LinkToMimicMovieDialogTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets a fresh folder and a fresh
		/// snapshot of the settings key.
		/// </summary>
		private readonly Sandbox mBox = new Sandbox();

		public void Dispose()
		{
			mBox.Dispose();
		}

		/// <summary>
		/// Every page value lives in the bag under an ("attribute", name) path, such as href,
		/// title, linkText or styleClass.
		/// </summary>
		private static object Bag( Dialog root, string name )
		{
			return root.PropertyBag[new DialogPropertyPath( "attribute", name )];
		}

		/// <summary>
		/// The search covers nested controls, and Single throws when the name matches none or
		/// several.
		/// </summary>
		private static ComboBox Combo( Dialog root, string name )
		{
			return Sandbox.Find<ComboBox>( root, name );
		}

		private static object[] Values( ComboBox combo )
		{
			return combo.Items.Cast<DialogItem>().Select( i => i.Value ).ToArray();
		}

		private static object Selected( ComboBox combo )
		{
			return ( (DialogItem) combo.SelectedItem ).Value;
		}

		/// <summary>
		/// Array.IndexOf compares by Equals, so the string matches an item's Value; a value not in
		/// the list gives -1, which clears the selection.
		/// </summary>
		private static void Select( ComboBox combo, string value )
		{
			combo.SelectedIndex = Array.IndexOf( Values( combo ), value );
		}

		private static void Ok( Dialog root )
		{
			Sandbox.Find<Button>( root, "mOK" ).PerformClick();
		}

		private static string Error( Dialog root, string name )
		{
			Control c = root.Controls.Find( name, true ).Single();
			// mErrors is private, so it is read by reflection from the control's direct parent,
			// which must be a Dialog; a parent without a provider yields "".
			FieldInfo errors = typeof( Dialog ).GetField( "mErrors", BindingFlags.NonPublic | BindingFlags.Instance );
			return ( errors.GetValue( c.Parent ) as ErrorProvider )?.GetError( c ) ?? "";
		}

		private static DialogResult Run( Dialog root, Action<Dialog> onShown )
		{
			// The timer must start before Run, because Run blocks in the dialog's message loop
			// until it closes, and the timer fires from inside that loop.
			Sandbox.WhenShown( onShown );
			return root.Run( null );
		}

		private static void Pick( Form picker, string file )
		{
			// The file name box is the only ComboBox of exactly that type with an editable
			// drop-down; typing a full path and clicking Open picks that file.
			picker.Controls.OfType<ComboBox>().Single( c => c.GetType() == typeof( ComboBox ) && c.DropDownStyle == ComboBoxStyle.DropDown ).Text = file;
			picker.Controls.OfType<Button>().Single( b => b.Text == "Open" ).PerformClick();
		}

		[Fact]
		public void LinksAMovieWithItsFormatAndRemembersIt()
		{
			mBox.RegisterMimic( 7 );
			string movie = mBox.File( "Intro.mimov" );
			// The fragment after # names the format, so the page must preselect "html5" and write
			// the same href back.
			Dialog root = Program.BuildLinkDialog( movie + "#html5" );
			string format = null;
			DialogResult result = Run( root, r =>
			{
				format = (string) Selected( Combo( r, "mType" ) );
				Sandbox.Find<TextBox>( r, "mTooltip" ).Text = "Watch it";
				Ok( r );
			} );

			Assert.Equal( DialogResult.OK, result );
			Assert.Equal( "html5", format );
			Assert.Equal( movie + "#html5", Bag( root, "href" ).ToString() );
			Assert.Equal( "Watch it", Bag( root, "title" ) );
			// The link text comes from the file name without its extension (Intro.mimov gives
			// Intro), and styleClass falls back to MimicLink.
			Assert.Equal( "Intro", Bag( root, "linkText" ) );
			Assert.Equal( "MimicLink", Bag( root, "styleClass" ) );
			// The recent list keeps the bare path, without the #html5 fragment.
			Assert.Equal( new[] { movie }, mBox.GetValue( @"Dialogs\LinkToMimicMovieDialog", "RecentMovies" ) );
		}

		[Fact]
		public void FormatsFollowTheMimicVersionAndTheFile()
		{
			// Checks that the format combo is enabled exactly when it has values.
			Func<string, object[]> formats = file =>
			{
				Dialog root = Program.BuildLinkDialog( mBox.File( file ) );
				object[] values = null;
				bool enabled = false;
				Run( root, r =>
				{
					values = Values( Combo( r, "mType" ) );
					enabled = Combo( r, "mType" ).Enabled;
					r.Close();
				} );
				Assert.Equal( values.Length > 0, enabled );
				return values;
			};

			mBox.RegisterMimic( 7 );
			// With version 7, a movie offers seven entries, a project the same less embed, and a
			// plain .mcmovie none. After re-registering as version 8 in the same sandbox, only the
			// blank entry and the two html5 ones are left.
			Assert.Equal( new[] { "", "mcmovie", "flash", "embed", "silverlight", "html5", "html5_embed" }, formats( "a.mimov" ) );
			Assert.Equal( new[] { "", "mcmovie", "flash", "silverlight", "html5", "html5_embed" }, formats( "b.miprj" ) );
			Assert.Empty( formats( "c.mcmovie" ) );
			mBox.RegisterMimic( 8 );
			Assert.Equal( new[] { "", "html5", "html5_embed" }, formats( "a.mimov" ) );
		}

		[Fact]
		public void AnEmbedFormatTakesObjectClassesAndShowsTheOtherPages()
		{
			mBox.RegisterMimic( 7 );
			Dialog root = Program.BuildLinkDialog( mBox.File( "a.mimov" ) );
			// An object class is preset so the test can check that embed formats keep it while
			// link formats show MimicLink.
			root.PropertyBag[new DialogPropertyPath( "attribute", "styleClass" )] = "MimicObject.Wide";
			Run( root, r =>
			{
				TabControl sheet = r.Controls.OfType<DialogTabSheetControl>().Single();
				ComboBox styles = Combo( r, "mStyleClass" );
				Assert.Equal( 1, sheet.TabCount );
				Assert.Equal( "MimicLink", Selected( styles ) );

				// An embed format adds a second tab, turns off link text and tooltip, and swaps
				// the class list to object classes with the preset one first.
				Select( Combo( r, "mType" ), "html5_embed" );
				Assert.Equal( 2, sheet.TabCount );
				Assert.False( Sandbox.Find<TextBox>( r, "mLinkText" ).Enabled );
				Assert.False( Sandbox.Find<TextBox>( r, "mTooltip" ).Enabled );
				Assert.Equal( new[] { "MimicObject.Wide", "MimicObject" }, Values( styles ) );
				Assert.Equal( "MimicObject.Wide", Selected( styles ) );

				Select( Combo( r, "mType" ), "html5" );
				Assert.Equal( 1, sheet.TabCount );
				Assert.Equal( "General", sheet.TabPages[0].Text );
				Assert.True( Sandbox.Find<TextBox>( r, "mLinkText" ).Enabled );

				Select( Combo( r, "mType" ), "html5_embed" );
				// Changing the source resets the format to the blank entry, which puts the page
				// back into link mode.
				Combo( r, "mSource" ).Text = mBox.File( "b.mimov" );
				Assert.Equal( "", Selected( Combo( r, "mType" ) ) );
				Assert.Equal( 1, sheet.TabCount );
				Assert.True( Sandbox.Find<TextBox>( r, "mLinkText" ).Enabled );
				Assert.Equal( "MimicLink", Selected( styles ) );
				r.Close();
			} );
		}

		[Fact]
		public void ThePickerFillsTheSourceAndCancellingItClosesTheDialog()
		{
			mBox.RegisterMimic( 7 );
			mBox.File( "project/Movies/First.mimov" );
			string project = mBox.File( "project/Demo.miprj", "<Project><Sections><Section Link=\"Movies/First.mimov\"/></Sections></Project>" );
			mBox.SetValue( @"Dialogs\LinkToMimicMovieDialog", "SelectMovieFile", mBox.Folder );
			// With no source, a file picker opens before the page. The predicate skips Dialog
			// forms, so the action fires only on the picker.
			Dialog root = Program.BuildLinkDialog( null );
			string preview = null;
			Sandbox.WhenShown<Form>( picker =>
			{
				Pick( picker, project );
				// This is queued inside the picker action before Open, so it is already running
				// when the page appears after the picker closes.
				Sandbox.WhenShown<Dialog>( r =>
				{
					preview = Sandbox.Find<GroupBox>( r, "groupBox1" ).Controls[0].Text;
					Ok( r );
				} );
			}, f => ! ( f is Dialog ) );

			Assert.Equal( DialogResult.OK, root.Run( null ) );
			Assert.Equal( "First.mimov", preview );
			Assert.Equal( project, Bag( root, "href" ).ToString() );
			Assert.Equal( "Demo", Bag( root, "linkText" ) );

			string filter = null, folder = null;
			Sandbox.WhenShown<Form>( picker =>
			{
				filter = picker.Controls.OfType<ComboBox>().Single( c => c.GetType() == typeof( ComboBox ) && c.DropDownStyle == ComboBoxStyle.DropDownList ).Items[0].ToString();
				// The folder box is the one ComboBox of a derived type; after the earlier pick it
				// shows "project", the folder of the picked file.
				folder = picker.Controls.OfType<ComboBox>().Single( c => c.GetType() != typeof( ComboBox ) ).Text;
				picker.Controls.OfType<Button>().Single( b => b.Text == "Cancel" ).PerformClick();
			}, f => ! ( f is Dialog ) );
			Assert.Equal( DialogResult.Cancel, Program.BuildLinkDialog( null ).Run( null ) );
			Assert.Equal( "All Supported File Types (*.mimov;*.miprj;*.mcmovie;*.mcmoviesys;*.mcmv)", filter );
			Assert.Equal( "project", folder );
		}

		[Fact]
		public void OkKeepsTheDialogOpenUntilTheFileAndLinkTextAreGood()
		{
			mBox.RegisterMimic( 7 );
			string missing = mBox.Folder + "/missing.mimov";
			Dialog root = Program.BuildLinkDialog( missing );
			Run( root, r =>
			{
				// A missing file puts an error on the source box, and OK does not close the page:
				// DialogResult stays None.
				Ok( r );
				Assert.Contains( "missing.mimov", Error( r, "mSource" ) );
				Assert.Equal( DialogResult.None, r.DialogResult );

				Combo( r, "mSource" ).Text = mBox.File( "a.mimov" );
				Sandbox.Find<TextBox>( r, "mLinkText" ).Text = "";
				Ok( r );
				Assert.Equal( "", Error( r, "mSource" ) );
				Assert.NotEqual( "", Error( r, "mLinkText" ) );
				Assert.Equal( DialogResult.None, r.DialogResult );
				// A failed OK writes nothing: href keeps the original path as Url renders it, and
				// no recent list is saved.
				Assert.Equal( new Url( missing ).ToString(), Bag( r, "href" ).ToString() );
				Assert.Null( mBox.GetValue( @"Dialogs\LinkToMimicMovieDialog", "RecentMovies" ) );

				// An embed format disables link text, so the empty text no longer blocks OK, and
				// linkText ends up null.
				Select( Combo( r, "mType" ), "html5_embed" );
				Ok( r );
			} );
			Assert.Equal( mBox.Folder + "/a.mimov#html5_embed", Bag( root, "href" ).ToString() );
			Assert.Null( Bag( root, "linkText" ) );
		}

		[Fact]
		public void RecentMoviesPutThePickedFileFirstAndFillTheSourceList()
		{
			mBox.RegisterMimic( 7 );
			string movie = mBox.File( "a.mimov" );
			string[] recent = Enumerable.Range( 0, 10 ).Select( i => "/old/" + i + ".mimov" ).ToArray();
			recent[4] = movie;
			mBox.SetValue( @"Dialogs\LinkToMimicMovieDialog", "RecentMovies", recent );

			Run( Program.BuildLinkDialog( movie ), Ok );
			string[] saved = (string[]) mBox.GetValue( @"Dialogs\LinkToMimicMovieDialog", "RecentMovies" );
			// The picked movie moves from index 4 to the front and its old place is dropped,
			// giving ten entries with no duplicate.
			Assert.Equal( new[] { movie }.Concat( recent.Where( r => r != movie ) ), saved );

			object[] items = null;
			Run( Program.BuildLinkDialog( movie ), r =>
			{
				items = Combo( r, "mSource" ).Items.Cast<object>().ToArray();
				r.Close();
			} );
			// The source box lists the saved paths in the same order.
			Assert.Equal( saved, items );
		}
	}
}
