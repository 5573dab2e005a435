// Stand-in for the maker's TELTATRO.AppKit.WebBrowser panel (an embedded browser, not rebuilt; Mono's
// WebBrowser shows nothing): it shows the text of the page it is sent to. See shared/stubs.md.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TELTATRO.AppKit.WebBrowser
{
	public class WebBrowserPanel : Panel
	{
		public WebBrowserPanel()
		{
			WebBrowser = new PageView();
			WebBrowser.Dock = DockStyle.Fill;
			Controls.Add( WebBrowser );
		}

		public PageView WebBrowser { get; private set; }
	}

	/// <summary>
	/// A read-only box with the page's text, its tags left out.
	/// </summary>
	public class PageView : TextBox
	{
		private const string AppLanguage = "applanguage:";

		public PageView()
		{
			Multiline = true;
			ReadOnly = true;
		}

		/// <summary>
		/// An "applanguage:" address is a page in the running program's folder.
		/// </summary>
		public void Navigate( string url )
		{
			if( url.StartsWith( AppLanguage ) )
				url = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, url.Substring( AppLanguage.Length ) );
			string text = Regex.Replace( File.ReadAllText( url ), "<[^>]*>", " " );
			Text = WebUtility.HtmlDecode( Regex.Replace( text, @"\s+", " " ) ).Trim();
		}
	}
}
