/*
 * Routes this kit's string lookups by numeric id to the core string manager, always naming
 * StringResources as the owning type.
 */
namespace TELTATRO.MimicFlareIntegrationKit
{
	internal abstract class StringResources : CoreKit.StringManager
	{
		public static string Get( int id, string s )
		{
			return CoreKit.StringManager.Get( typeof( StringResources ), id, s );
		}

		/// <summary>
		/// Same lookup, with a caller-supplied language list passed through.
		/// </summary>
		public static string Get( CoreKit.StringList langs, int id, string s )
		{
			return CoreKit.StringManager.Get( langs, typeof( StringResources ), id, s );
		}

		public static string GetSL( int id, string s )
		{
			return CoreKit.StringManager.GetSL( typeof( StringResources ), id, s );
		}
	}
}
