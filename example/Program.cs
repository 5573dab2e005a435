// The host program's part, and no more: it shows the kit's dialogs and runs a build step with it.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.MimicFlareIntegrationKit;

public static class Program
{
	[STAThread]
	public static int Main( string[] args )
	{
		// The first argument picks the command; with no arguments it is "", which falls through to
		// the usage text.
		switch( args.Length > 0 ? args[0] : "" )
		{
			case "compile":
				// Compile needs a link, a content folder and an output folder; the FlareType is
				// optional and is null when missing.
				if( args.Length < 4 )
					break;
				Compile( args[1], args[2], args[3], args.Length > 4 ? args[4] : null );
				// The exit code is 0 even when no link comes back.
				return 0;
			case "link":
				return Link( args.Length > 1 ? args[1] : null );
			case "quickpick":
				return QuickPick();
			case "open":
				if( args.Length < 2 )
					break;
				return Open( args[1] );
			case "launch":
				return Open( null );
		}
		// Any unknown command, or one with missing arguments, ends here with exit code 2.
		Console.WriteLine( "usage: example compile <movie link> <content folder> <output folder> [FlareType]" );
		Console.WriteLine( "       example link [movie file] | quickpick | open <file> | launch" );
		return 2;
	}

	/// <summary>
	/// A build step: compiles or copies one movie link, as a help build does for each link.
	/// </summary>
	private static void Compile( string link, string contentFolder, string outputFolder, string flareType )
	{
		MimicCompilerClient client = new MimicCompilerClient();
		client.ContentFolder = new Url( Path.GetFullPath( contentFolder ) );
		client.OutputFolder = new Url( Path.GetFullPath( outputFolder ) );
		client.FlareType = flareType;
		// A link with a colon, such as "C:\m.mimic" or a URL, is kept as it is; "m.mimic" is
		// resolved against the current directory.
		IUrl movieLink = new Url( link.Contains( ":" ) ? link : Path.GetFullPath( link ) );
		// Links that MimicCompilerClient does not handle are never compiled, so they print "no
		// link returned".
		IUrl newLink = MimicCompilerClient.HandlesLink( movieLink ) ? client.Compile( null, movieLink, null, null ) : null;
		Console.WriteLine( newLink == null ? "no link returned" : "link: " + newLink );
		foreach( Url url in client.GeneratedFiles )
			Console.WriteLine( "generated: " + url );
	}

	/// <summary>
	/// DialogPropertyPath keys are equal when their parts are, so this key and the "href" path read
	/// back in Link reach the same bag entry.
	/// </summary>
	private static readonly DialogPropertyPath Href = new DialogPropertyPath( "attribute", "href" );

	/// <summary>
	/// The host's tab dialog: the Link To Mimic Movie page, a page for the host's embed options, OK
	/// and Cancel. The PropertyBag holds the link's attributes.
	/// </summary>
	public static Dialog BuildLinkDialog( string movieFile )
	{
		Dialog root = new Dialog();
		root.Name = "LinkToMimicMovieHost";
		root.Text = "Link To Mimic Movie";
		root.ClientSize = new Size( 680, 580 );
		DialogTabSheetControl sheet = new DialogTabSheetControl();
		sheet.SetBounds( 8, 8, 664, 532 );
		AddPage( sheet, new LinkToMimicMovieDialog() );
		AddPage( sheet, new Dialog { Name = "EmbedOptions", Text = "Embed Options" } );
		// mOK sets no DialogResult, so a click on it goes through Dialog.OnControlClicked to
		// Accept, which validates every page first; Cancel closes the dialog directly.
		Button ok = new Button { Name = "mOK", Text = SharedStrings.DialogOK, Location = new Point( 516, 548 ) };
		Button cancel = new Button { Name = "mCancel", Text = SharedStrings.DialogCancel, Location = new Point( 597, 548 ), DialogResult = DialogResult.Cancel };
		root.Controls.AddRange( new Control[] { sheet, ok, cancel } );
		root.CancelButton = cancel;
		if( movieFile != null )
			root.PropertyBag[Href] = new Url( Path.GetFullPath( movieFile ) );
		root.PropertyBag[new DialogPropertyPath( "attribute", "aStyleClasses" )] = new[] { "MimicLink.Popup", "MimicLink", "Plain" };
		root.PropertyBag[new DialogPropertyPath( "attribute", "objectStyleClasses" )] = new[] { "MimicObject.Wide", "MimicObject" };
		return root;
	}

	private static void AddPage( DialogTabSheetControl sheet, Dialog page )
	{
		// As a non-top-level form the page skips its own OnLoad life; the root dialog runs it for
		// all pages.
		page.TopLevel = false;
		page.FormBorderStyle = FormBorderStyle.None;
		page.Dock = DockStyle.Fill;
		TabPage tab = new TabPage( page.Text );
		tab.Controls.Add( page );
		// A form made a child control starts hidden and must be shown to appear in its tab.
		page.Visible = true;
		sheet.TabPages.Add( tab );
	}

	private static int Link( string movieFile )
	{
		using( Dialog root = BuildLinkDialog( movieFile ) )
		{
			// Run is ShowDialog; the result is OK only after Accept's validation passes.
			if( root.Run( null ) != DialogResult.OK )
			{
				Console.WriteLine( "cancelled" );
				return 1;
			}
			foreach( string name in new[] { "href", "title", "linkText", "styleClass" } )
				Console.WriteLine( "{0}: {1}", name, root.PropertyBag[new DialogPropertyPath( "attribute", name )] );
			return 0;
		}
	}

	private static int QuickPick()
	{
		using( QuickPickMimicMovieDialog dialog = new QuickPickMimicMovieDialog() )
		{
			if( dialog.Run( null ) != DialogResult.OK )
			{
				Console.WriteLine( "cancelled" );
				return 1;
			}
			Console.WriteLine( "selected: " + dialog.GetSelectedUrl() );
			return 0;
		}
	}

	/// <summary>
	/// Opens the file in Mimic, or launches Mimic when there is none, from a window of the example.
	/// </summary>
	private static int Open( string file )
	{
		using( Form window = new Form { Text = "Example" } )
		{
			// Mimic is opened once the window is shown, so the window can serve as owner; closing
			// it then ends Application.Run.
			window.Shown += delegate
			{
				if( file == null )
					MimicClient.Launch( window );
				else
					Console.WriteLine( "Open returned " + MimicClient.Open( window, new Url( Path.GetFullPath( file ) ) ) );
				window.Close();
			};
			Application.Run( window );
		}
		// Open returns 0 whatever Mimic's call returned.
		return 0;
	}
}
