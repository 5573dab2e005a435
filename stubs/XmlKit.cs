// Stand-in for the maker's TELTATRO.XmlKit (not to be had): small helpers on System.Xml. Only what
// the kit calls; see shared/stubs.md.
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
	public static class XmlDocumentWrapper
	{
		public static void Load( XmlDocument document, IUrl url )
		{
			document.Load( url.ToFileSystemPath() );
		}
	}

	public class XmlNodeWrapper
	{
		private readonly XmlNode mNode;

		public XmlNodeWrapper( XmlNode node )
		{
			mNode = node;
		}

		public int GetAttributeInt( string name, int defaultValue )
		{
			int value;
			return int.TryParse( GetAttributeString( mNode, name ), out value ) ? value : defaultValue;
		}

		/// <summary>
		/// The first child element of that name, added when it is missing.
		/// </summary>
		public static XmlNode AcquireChild( XmlNode node, string name )
		{
			return node[name] ?? node.AppendChild( node.OwnerDocument.CreateElement( name ) );
		}

		public static XmlNodeList LookupChildren( XmlNode node, string name )
		{
			return node.SelectNodes( name );
		}

		/// <summary>
		/// Null when the attribute is not there.
		/// </summary>
		public static string GetAttributeString( XmlNode node, string name )
		{
			return node.Attributes?[name]?.Value;
		}
	}
}
