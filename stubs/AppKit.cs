// Stand-in for the rest of the maker's TELTATRO.AppKit (not to be had): dialog values, the tab sheet
// that holds dialog pages, shared strings, and opening a file in another program. Only what the kit
// calls; see shared/stubs.md.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// An entry of a list: the value it stands for and the text shown.
	/// </summary>
	public class DialogItem
	{
		public static readonly DialogItem Default = new DialogItem( "", "(Default)" );

		private readonly string mText;

		public DialogItem( object value, string text )
		{
			Value = value;
			mText = text;
		}

		public object Value { get; private set; }

		public override string ToString()
		{
			return mText;
		}
	}

	/// <summary>
	/// A key of the property bag; equal when its parts are.
	/// </summary>
	public class DialogPropertyPath
	{
		private readonly string mPath;

		public DialogPropertyPath( string group, string name )
		{
			mPath = group + "/" + name;
		}

		public override bool Equals( object other )
		{
			return other is DialogPropertyPath && ( (DialogPropertyPath) other ).mPath == mPath;
		}

		public override int GetHashCode()
		{
			return mPath.GetHashCode();
		}
	}

	public class DialogPropertyBag
	{
		private readonly Dictionary<DialogPropertyPath, object> mValues = new Dictionary<DialogPropertyPath, object>();

		public object this[DialogPropertyPath path]
		{
			get
			{
				object value;
				mValues.TryGetValue( path, out value );
				return value;
			}
			set { mValues[path] = value; }
		}
	}

	public static class SharedStrings
	{
		public const string DialogOK = "OK";
		public const string DialogCancel = "Cancel";
	}

	/// <summary>
	/// A TabControl whose pages hold Dialog pages, one ControlCell a page.
	/// </summary>
	public class DialogTabSheetControl : TabControl
	{
		private readonly List<ControlCell> mCells = new List<ControlCell>();

		public IList<ControlCell> Cells
		{
			get
			{
				foreach( TabPage page in TabPages )
					if( ! mCells.Any( cell => cell.Page == page ) )
						mCells.Add( new ControlCell( page ) );
				return mCells;
			}
		}
	}

	/// <summary>
	/// A page's state in its sheet, applied by Invalidate: a hidden cell's tab leaves the strip and
	/// comes back in its place when it is shown again.
	/// </summary>
	public class ControlCell
	{
		public ControlCell( TabPage page )
		{
			Page = page;
			Enabled = true;
			Visible = true;
		}

		public TabPage Page { get; private set; }

		public bool Enabled { get; set; }

		public bool Visible { get; set; }

		public bool Selected
		{
			get { return ( Page.Parent as TabControl )?.SelectedTab == Page; }
		}

		public void Invalidate( DialogTabSheetControl sheet )
		{
			Page.Enabled = Enabled;
			foreach( Control page in Page.Controls )
				page.Enabled = Enabled;
			bool shown = sheet.TabPages.Contains( Page );
			if( Visible && ! shown )
				sheet.TabPages.Insert( sheet.Cells.TakeWhile( cell => cell != this ).Count( cell => sheet.TabPages.Contains( cell.Page ) ), Page );
			else if( ! Visible && shown )
				sheet.TabPages.Remove( Page );
		}
	}

	public class UserAssistent
	{
		public UserAssistent( Control owner )
		{
		}

		/// <summary>
		/// Starts the application with the file's path, when there is a file; false when the
		/// application is not there.
		/// </summary>
		public bool TryOpenRemoteFile( string channel, IUrl application, IUrl file )
		{
			if( ! application.DoesFileExist() )
				return false;
			Process.Start( application.ToFileSystemPath(), file.IsEmpty ? "" : "\"" + file.ToFileSystemPath() + "\"" );
			return true;
		}
	}
}
