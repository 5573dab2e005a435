// Stand-in for the maker's TELTATRO.MoviePlayerKit movie player (a renderer, not rebuilt): it shows
// the name of the movie it was given. See shared/stubs.md.
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.MoviePlayerKit
{
	public class MoviePreviewControl : Label
	{
		public MoviePreviewControl()
		{
			TextAlign = ContentAlignment.MiddleCenter;
		}

		/// <summary>
		/// Null shows nothing.
		/// </summary>
		public void Load( IUrl movie )
		{
			Text = movie == null ? "" : movie.Name;
		}
	}
}
