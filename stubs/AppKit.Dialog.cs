// Stand-in for the maker's TELTATRO.AppKit Dialog framework (not to be had), on Windows Forms. Only
// what the kit calls, with the life, events and accept of shared/stubs.md.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A dialog, or a page of one when it sits, not top-level, inside another Dialog. The outermost
	/// one runs the life of all: on load each restores its "savevalue" controls, InitLocalizedStrings and
	/// OnDialogInit, then each OnUpdateUI( null ); once shown, each OnDialogVisible. A control's
	/// event reaches the Dialog that holds it, but never while the outermost one is already inside
	/// one of those calls.
	/// </summary>
	public class Dialog : Form
	{
		private readonly Dictionary<Control, Dictionary<string, object>> mControlProperties = new Dictionary<Control, Dictionary<string, object>>();
		private readonly DialogPropertyBag mPropertyBag = new DialogPropertyBag();
		private CoreKit.Registry mRegistry;
		private ErrorProvider mErrors;
		private bool mBusy;

		public string HelpSystemCSHID { get; set; }

		public Dialog RootDialog
		{
			get
			{
				Dialog root = this;
				for( Control c = Parent; c != null; c = c.Parent )
					root = c as Dialog ?? root;
				return root;
			}
		}

		/// <summary>
		/// The outermost dialog's values; a missing one reads null.
		/// </summary>
		public DialogPropertyBag PropertyBag
		{
			get { return RootDialog.mPropertyBag; }
		}

		/// <summary>
		/// This dialog's settings: Software\TorbeTra Software\Dialogs\(its Name).
		/// </summary>
		public CoreKit.Registry Registry
		{
			get
			{
				if( mRegistry == null )
					mRegistry = new CoreKit.Registry( new PropertyPath { "CurrentUser", "Software", "TorbeTra Software", "Dialogs", Name } );
				return mRegistry;
			}
		}

		public DialogResult Run( IWin32Window owner )
		{
			return ShowDialog( owner );
		}

		public object GetFromPropertyBag( DialogPropertyPath path, object defaultValue )
		{
			return PropertyBag[path] ?? defaultValue;
		}

		public virtual void InitLocalizedStrings()
		{
		}

		protected virtual void OnDialogInit( EventArgs e )
		{
		}

		protected virtual void OnDialogVisible( EventArgs e )
		{
		}

		/// <summary>
		/// Returns whether the click was handled; here a click on mOK, when that button sets no
		/// DialogResult of its own, accepts the dialog.
		/// </summary>
		protected virtual bool OnControlClicked( Control c )
		{
			Button button = c as Button;
			if( button == null || button.Name != "mOK" || button.DialogResult != DialogResult.None )
				return false;
			RootDialog.Accept();
			return true;
		}

		protected virtual void OnSelectedIndexChanged( Control c )
		{
		}

		protected virtual void OnUpdateUI( Control c )
		{
		}

		protected virtual void OnValidateInput( CancelEventArgs e )
		{
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			if( ! TopLevel )
				return;
			List<Dialog> dialogs = Dialogs();
			foreach( Control c in Descendants( this ).ToList() )
				Hook( c );
			Dispatch( delegate
			{
				foreach( Dialog d in dialogs )
				{
					d.RestoreValues();
					d.InitLocalizedStrings();
					d.OnDialogInit( e );
				}
				foreach( Dialog d in dialogs )
					d.OnUpdateUI( null );
			} );
		}

		protected override void OnShown( EventArgs e )
		{
			if( TopLevel )
				Dispatch( delegate
				{
					foreach( Dialog d in Dialogs() )
					{
						d.Enabled = true;	// Mono's modal loop turns off every other open form, pages too
						d.OnDialogVisible( e );
					}
				} );
			base.OnShown( e );
		}

		/// <summary>
		/// A DataGridView's cell handler: a double-click on a row accepts, as mOK would, when mOK
		/// is enabled or there is none.
		/// </summary>
		protected void AcceptOnDoubleClick( object sender, DataGridViewCellEventArgs e )
		{
			Dialog root = RootDialog;
			Control[] ok = root.Controls.Find( "mOK", true );
			if( e.RowIndex >= 0 && ( ok.Length == 0 || ok[0].Enabled ) )
				root.Dispatch( root.Accept );
		}

		// The pages first, then the dialog; none may cancel.
		private void Accept()
		{
			List<Dialog> dialogs = Dialogs();
			dialogs.Add( this );
			dialogs.RemoveAt( 0 );
			CancelEventArgs e = new CancelEventArgs();
			foreach( Dialog d in dialogs )
			{
				d.OnValidateInput( e );
				if( e.Cancel )
					return;
			}
			foreach( Dialog d in dialogs )
				foreach( Control c in d.SavedControls() )
					d.Registry.RootKey.SetValue( c.Name, d.GetControlString( c ) );
			DialogResult = DialogResult.OK;
			if( ! Modal )
				Close();
		}

		private void Hook( Control c )
		{
			if( c is ButtonBase )
				c.Click += delegate { Deliver( c, d => d.OnControlClicked( c ) ); };
			EventHandler selected = delegate { Deliver( c, d => d.OnSelectedIndexChanged( c ) ); };
			if( c is ComboBox )
				( (ComboBox) c ).SelectedIndexChanged += selected;
			if( c is DataGridView )
				( (DataGridView) c ).SelectionChanged += selected;
			if( c is TextBox || ( c as ComboBox )?.DropDownStyle == ComboBoxStyle.DropDown )
				c.TextChanged += delegate { Deliver( c, d => { } ); };
		}

		// Runs the call, then OnUpdateUI, on the Dialog that holds the control, while there is one.
		private static void Deliver( Control c, Action<Dialog> call )
		{
			Control holder = c.Parent;
			while( holder != null && ! ( holder is Dialog ) )
				holder = holder.Parent;
			Dialog d = holder as Dialog;
			d?.RootDialog.Dispatch( delegate
			{
				call( d );
				d.OnUpdateUI( c );
			} );
		}

		private void Dispatch( Action call )
		{
			if( mBusy )
				return;
			mBusy = true;
			try
			{
				call();
			}
			finally
			{
				mBusy = false;
			}
		}

		// This dialog first, then each Dialog page inside it.
		private List<Dialog> Dialogs()
		{
			List<Dialog> dialogs = Descendants( this ).OfType<Dialog>().ToList();
			dialogs.Insert( 0, this );
			return dialogs;
		}

		private static IEnumerable<Control> Descendants( Control parent )
		{
			foreach( Control c in parent.Controls )
			{
				yield return c;
				foreach( Control d in Descendants( c ) )
					yield return d;
			}
		}

		private void RestoreValues()
		{
			foreach( Control c in SavedControls() )
			{
				string value = Registry.GetString( c.Name, null );
				if( value != null )
					SetControl( c, value );
			}
		}

		private List<Control> SavedControls()
		{
			return mControlProperties.Keys.Where( c => Equals( GetControlProperty( c, "savevalue" ), true ) ).ToList();
		}

		private object GetControlProperty( Control c, string name )
		{
			Dictionary<string, object> properties;
			object value = null;
			if( mControlProperties.TryGetValue( c, out properties ) )
				properties.TryGetValue( name, out value );
			return value;
		}

		/// <summary>
		/// "savevalue" (true: the control's value is kept in Registry) and "valueColumn" ("rowTag":
		/// a DataGridView's value is its selected row's Tag).
		/// </summary>
		protected void SetControlProperty( Control c, string name, object value )
		{
			if( ! mControlProperties.ContainsKey( c ) )
				mControlProperties[c] = new Dictionary<string, object>();
			mControlProperties[c][name] = value;
		}

		/// <summary>
		/// A ComboBox: its selected DialogItem's Value. A DataGridView: its selected row. A
		/// RadioButton or CheckBox: Checked. Another control: its text.
		/// </summary>
		protected object GetControl( Control c )
		{
			ComboBox combo = c as ComboBox;
			if( combo != null )
				return ( combo.SelectedItem as DialogItem )?.Value;
			DataGridView grid = c as DataGridView;
			if( grid != null )
			{
				if( grid.SelectedRows.Count == 0 )
					return null;
				DataGridViewRow row = grid.SelectedRows[0];
				return Equals( GetControlProperty( grid, "valueColumn" ), "rowTag" ) ? row.Tag : row;
			}
			if( c is RadioButton )
				return ( (RadioButton) c ).Checked;
			if( c is CheckBox )
				return ( (CheckBox) c ).Checked;
			return c.Text;
		}

		protected string GetControlString( Control c )
		{
			return Convert.ToString( GetControl( c ) );
		}

		/// <summary>
		/// A ComboBox selects the DialogItem with that Value, and keeps its selection when there is
		/// none.
		/// </summary>
		protected void SetControl( Control c, object value )
		{
			ComboBox combo = c as ComboBox;
			if( combo != null )
			{
				for( int i = 0; i < combo.Items.Count; i++ )
					if( Equals( ( combo.Items[i] as DialogItem )?.Value, value ) )
						combo.SelectedIndex = i;
			}
			else if( c is RadioButton )
				( (RadioButton) c ).Checked = Convert.ToBoolean( value );
			else if( c is CheckBox )
				( (CheckBox) c ).Checked = Convert.ToBoolean( value );
			else
				c.Text = Convert.ToString( value );
		}

		protected void AddList( ComboBox combo, object value, string text )
		{
			combo.Items.Add( new DialogItem( value, text ) );
		}

		protected void AddDefaultList( ComboBox combo, string text )
		{
			AddList( combo, DialogItem.Default.Value, text ?? DialogItem.Default.ToString() );
		}

		protected void ClearList( DataGridView grid )
		{
			grid.Rows.Clear();
		}

		protected DataGridViewRow AddRow( DataGridView grid, params object[] cells )
		{
			return grid.Rows[grid.Rows.Add( cells )];
		}

		/// <summary>
		/// The new control takes the old one's place: its parent, position, bounds, anchors and tab
		/// index.
		/// </summary>
		protected void ReplaceControl( Control oldControl, Control newControl )
		{
			Control parent = oldControl.Parent;
			int index = parent.Controls.GetChildIndex( oldControl );
			newControl.Bounds = oldControl.Bounds;
			newControl.Anchor = oldControl.Anchor;
			newControl.Dock = oldControl.Dock;
			newControl.TabIndex = oldControl.TabIndex;
			parent.Controls.Remove( oldControl );
			parent.Controls.Add( newControl );
			parent.Controls.SetChildIndex( newControl, index );
		}

		/// <summary>
		/// False, with the message shown on the control, when its text names no existing file.
		/// </summary>
		protected bool ValidateExistingFile( Control c, string fieldName )
		{
			return ShowError( c, File.Exists( c.Text ), string.Format( "{0}: the file \"{1}\" does not exist.", fieldName, c.Text ) );
		}

		protected bool ValidateNonEmpty( Control c, string fieldName )
		{
			return ShowError( c, c.Text.Trim().Length > 0, string.Format( "{0}: a value is needed.", fieldName ) );
		}

		private bool ShowError( Control c, bool valid, string message )
		{
			if( mErrors == null )
				mErrors = new ErrorProvider( this );
			mErrors.SetIconAlignment( c, ErrorIconAlignment.MiddleLeft );	// fields reach the right edge of a page
			mErrors.SetError( c, valid ? "" : message );
			return valid;
		}

		/// <summary>
		/// Appends "text (*.a;*.b)|*.a;*.b" to the dialog's filter.
		/// </summary>
		protected void AddFilterExtensionList( FileDialog dialog, string text, string extensions )
		{
			string patterns = "*." + extensions.Replace( ";", ";*." );
			dialog.Filter = ( string.IsNullOrEmpty( dialog.Filter ) ? "" : dialog.Filter + "|" ) + text + " (" + patterns + ")|" + patterns;
		}

		protected void AddFilterExtension( FileDialog dialog, string text, string extension )
		{
			AddFilterExtensionList( dialog, text, extension );
		}

		/// <summary>
		/// Opens the file dialog in the folder last kept under that name.
		/// </summary>
		protected void RestoreFileDialog( FileDialog dialog, string key )
		{
			dialog.InitialDirectory = Registry.GetString( key, "" );
		}

		protected void StoreFileDialog( FileDialog dialog, string key )
		{
			Registry.RootKey.SetValue( key, Path.GetDirectoryName( dialog.FileName ) );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && mRegistry != null )
			{
				mRegistry.Dispose();
				mRegistry = null;
			}
			base.Dispose( disposing );
		}
	}
}
