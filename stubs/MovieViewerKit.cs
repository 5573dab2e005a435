// Stand-in for the maker's TELTATRO.MovieViewerKit (not to be had): reads a movie system file. Only
// what the kit calls; see shared/stubs.md.
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.MovieViewerKit
{
	/// <summary>
	/// A .mcmoviesys or .mcmv file: an XML root element whose StartFile attribute is a path
	/// relative to the file's folder.
	/// </summary>
	public class MovieSystem
	{
		public IUrl RootUrl { get; private set; }
		public IUrl StartFile { get; private set; }

		public void Load( IUrl url )
		{
			XmlDocument document = new XmlDocument();
			XmlDocumentWrapper.Load( document, url );
			RootUrl = url.ToFolder();
			StartFile = RootUrl.AddFile( XmlNodeWrapper.GetAttributeString( document.DocumentElement, "StartFile" ) );
		}
	}
}
