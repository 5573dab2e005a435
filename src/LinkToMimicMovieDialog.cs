/*
 * Dialog page for linking a movie file: the user picks the file, a playback format and a style
 * class, and the page writes the link attributes back to the root dialog's property bag.
 * OnDialogInit reads any existing href, title, link text and both style class lists from the bag.
 * It then rebuilds the format list from the file extension and the MimicClient version. Whether
 * the chosen format is an embed type drives which fields are enabled, which style classes are
 * offered and whether the other tab pages show. Changing the source or format reruns this chain.
 * On validation the href is built and the path moves to the front of a recent list.
 */
namespace TELTATRO.MimicFlareIntegrationKit
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using System.ComponentModel;
	using TELTATRO.AppKit;
	using TELTATRO.CoreKit;
	using TELTATRO.MoviePlayerKit;
	
	// ------------------------------------------------------------------------------------------------------------------------
	
	public class LinkToMimicMovieDialog : Dialog
	{
		private MoviePreviewControl mMoviePreview;
		private IUrl mSourceUrl;
		/// <summary>
		/// Both lists are read once in OnDialogInit; ResetStyleClasses uses the object list for
		/// embed formats and this one otherwise.
		/// </summary>
		private IEnumerable<string> mAStyleClasses;
		private IEnumerable<string> mObjectStyleClasses;
		
		public IUrl SourceUrl {
			get { return mSourceUrl; }
			set { mSourceUrl = value; }
		}
		
		public string Tooltip {
			get { return mTooltip.Text; }
			set { mTooltip.Text = value; }
		}
		
		public string LinkText {
			get { return mLinkText.Text; }
			set { mLinkText.Text = value; }
		}
		
		/// <summary>
		/// Only "embed" and "html5_embed" count; these formats disable link text and screen tip,
		/// switch to object style classes and show the other tab pages.
		/// </summary>
		private bool IsEmbeddedType {
			get { return GetControl (mType) == "embed" || GetControl (mType) == "html5_embed"; }
		}
		
		public LinkToMimicMovieDialog ()
		{
			InitializeComponent ();
		}
		
		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();

			mLinkTextLabel.Text = StringResources.Get (16, "Link Text:");
			label4.Text = StringResources.Get (47, "Style Class:");
			groupBox1.Text = StringResources.Get (6, "Preview");
			mToolTipLabel.Text = StringResources.Get (55, "Screen Tip:");
			label1.Text = StringResources.Get (52, "Format:");
			label2.Text = StringResources.Get (53, "File:");
			Text = StringResources.Get (54, "General");
		}
		
		protected override bool OnControlClicked (Control c)
		{
			if (c == mBrowse) {
				SelectFile ();
				return true;
			}
			return base.OnControlClicked (c);
		}
		protected override void OnDialogInit (EventArgs e)
		{
			base.OnDialogInit (e);
			
			mMoviePreview = new MoviePreviewControl ();
			// The designer PictureBox only reserves the layout slot; the preview control must be
			// in place before LoadPreview uses mMoviePreview.
			base.ReplaceControl (mPreview, mMoviePreview);
			
			LoadRecentMovies();
			
			IUrl url = GetFromPropertyBag (new DialogPropertyPath ("attribute", "href"), null) as IUrl;
			if (url != null) {
				mSource.Text = url.ToFileSystemPath ();
			}
			
			// ResetTypes clears and refills the format items, so it must run before the stored
			// fragment is selected; an empty fragment selects the default item.
			ResetTypes ();
			if (url != null) {
				SetControl (mType, string.IsNullOrEmpty (url.PlainFragment) ? DialogItem.Default.Value : url.PlainFragment);
			}
			
			string tooltip = GetFromPropertyBag (new DialogPropertyPath (@"attribute", "title"), null) as string;
			if (tooltip != null) {
				SetControl (mTooltip, tooltip);
			}
			string linkText = GetFromPropertyBag (new DialogPropertyPath (@"attribute", "linkText"), null) as string;
			if (linkText != null) {
				SetControl (mLinkText, linkText);
			}

			// These lists must be loaded before OnSelectedIndexChanged below, which fills the
			// style class combo from them.
			mAStyleClasses = GetFromPropertyBag (new DialogPropertyPath (@"attribute", "aStyleClasses"), null) as IEnumerable<string>;
			mObjectStyleClasses = GetFromPropertyBag (new DialogPropertyPath (@"attribute", "objectStyleClasses"), null) as IEnumerable<string>;
			OnSelectedIndexChanged (mType);
			
			ResetOtherDialogPages ();
			
			LoadPreview ();
		}
		
		protected override void OnDialogVisible (EventArgs e)
		{
			base.OnDialogVisible (e);
			// With no file yet, the picker opens at once; cancelling it leaves the source empty
			// and closes the whole dialog.
			if (string.IsNullOrEmpty (mSource.Text)) {
				SelectFile ();
				if (string.IsNullOrEmpty (mSource.Text)) {
					RootDialog.Close ();
				}
			}
			// Only formats with an editable link text get a default, taken from the file name
			// without its extension.
			if (mLinkText.Enabled && string.IsNullOrEmpty (mLinkText.Text)) {
				Url url = new Url (mSource.Text);
				SetControl (mLinkText, url.NameWithoutExtension);
			}
		}
		
		protected override void OnSelectedIndexChanged (Control c)
		{
			if (c == mType) {
				if (IsEmbeddedType) {
					mLinkText.Enabled = false;
					mLinkTextLabel.Enabled = false;
					mTooltip.Enabled = false;
					mToolTipLabel.Enabled = false;
				} else {
					mLinkText.Enabled = true;
					mLinkTextLabel.Enabled = true;
					mTooltip.Enabled = true;
					mToolTipLabel.Enabled = true;
				}
				
				ResetStyleClasses ();
			}
			base.OnSelectedIndexChanged (c);
		}
		
		protected override void OnUpdateUI (Control c)
		{
			// A new source can change which formats exist, so types are rebuilt and the enable
			// state and style classes reapplied before the tab pages are updated.
			if (c == mSource) {
				ResetTypes ();
				OnSelectedIndexChanged (mType);
			}
			if (c == mType || c == mSource) {
				ResetOtherDialogPages ();
			}
			base.OnUpdateUI(c);
		}
		
		protected override void OnValidateInput (CancelEventArgs e)
		{
			// The source file must exist; link text is required only for non-embed formats.
			if (!ValidateExistingFile (mSource, StringResources.Get (9, "Source File"))) {
				e.Cancel = true;
				return;
			}
			if (!IsEmbeddedType && !ValidateNonEmpty (mLinkText, StringResources.Get (48, "Link Text"))) {
				e.Cancel = true;
				return;
			}
			base.OnValidateInput (e);
			if (!e.Cancel) {
				// The href keeps only the path, with the format value as its fragment when the
				// format combo is enabled and a value is chosen; Brightleaf movie files get no
				// fragment.
				Url url = new Url (mSource.Text).ToPathOnly ();
				if (mType.Enabled) {
					string item = GetControl (mType) as string;
					if (!string.IsNullOrEmpty (item)) {
						url.Fragment = item;
					}
				}
				RootDialog.PropertyBag [new DialogPropertyPath (@"attribute", "href")] = url;
				// Title and link text are written only when enabled, so embed formats leave any
				// earlier values in the bag untouched.
				if (mTooltip.Enabled) {
					RootDialog.PropertyBag [new DialogPropertyPath (@"attribute", "title")] = mTooltip.Text;
				}
				if (mLinkText.Enabled) {
					RootDialog.PropertyBag [new DialogPropertyPath (@"attribute", "linkText")] = mLinkText.Text;
				}
				RootDialog.PropertyBag [new DialogPropertyPath (@"attribute", "styleClass")] = mStyleClass.Text;
				
				Registry registry = Registry;
				if (registry != null) {
					string urlString = mSource.Text;
					// The path is removed and reinserted at the front, then the list is cut to 10;
					// choosing the third entry again moves it to the top without a duplicate.
					StringList list = registry.GetStringList ("RecentMovies");
					list.Remove (urlString);
					list.Insert (0, urlString);
					list.TrimToCount (10);
					registry.SetList ("RecentMovies", list);
				}
			}
		}
		
		/// <summary>
		/// Returns null for an empty source; otherwise the selected format string becomes the plain
		/// fragment.
		/// </summary>
		public IUrl GetSelectedUrl ()
		{
			Url url = new Url (mSource.Text);
			if (url.IsEmpty) {
				return null;
			} else {
				url.PlainFragment = GetControlString (mType);
				return url;
			}
		}
		
		/// <summary>
		/// Brightleaf movie extensions leave the format combo empty and disabled. Otherwise the
		/// default item comes first, then version-dependent formats: below major 8 the player,
		/// flash and silverlight (major 2 and up) entries, plus flash embed for Mimic movies above
		/// 5.0 (5.1 yes, 5.0 no); from major 7 the HTML5 pair. Major 7 gets both sets, 8 and later
		/// only HTML5.
		/// </summary>
		private void ResetTypes ()
		{
			Url src = new Url (mSource.Text);
			if (src == null) {
				return;
			}
			mType.Items.Clear ();
			
			if (src.HasExtensionIn ("mcmovie;mcmoviesys;mcmv")) {
				mType.Enabled = false;
				return;
			}
			
			mType.Enabled = true;
			AddDefaultList (mType, null);
			Version ver = MimicClient.GetVersion ();
			if (ver.Major < 8) {
				AddList (mType, @"mcmovie", @"Brightleaf Movie Player");
				AddList (mType, @"flash", @"Adobe Flash");
				if (src.HasExtensionIn (TELTATRO.CoreKit.FileExtensions.MimicMovie)) {
					if (ver.Major > 5 || (ver.Major == 5 && ver.Minor > 0)) {
						AddList (mType, @"embed", @"Adobe Flash (Embed)");
					}
				}
				if (ver.Major > 1) {
					AddList (mType, @"silverlight", @"Microsoft Silverlight");
				}
			}
			if (ver.Major >= 7) {
				AddList (mType, @"html5", @"HTML5");
				AddList (mType, @"html5_embed", @"HTML5 (Embed)");
			}
			// Index 0 is always the default item added above.
			mType.SelectedIndex = 0;
		}
		
		/// <summary>
		/// The page sits two levels below the tab sheet; when not hosted in one, nothing happens.
		/// Every tab cell except the selected one is enabled and shown only for an enabled embed
		/// format.
		/// </summary>
		private void ResetOtherDialogPages ()
		{
			Control parent = this.Parent;
			if (parent == null) {
				return;
			}
			
			DialogTabSheetControl tabsheet = parent.Parent as DialogTabSheetControl;
			if (tabsheet == null) {
				return;
			}
			
			bool show = mType.Enabled && IsEmbeddedType;
			
			foreach (ControlCell cell in tabsheet.Cells) {
				if (cell.Selected) {
					continue;
				}
				cell.Enabled = show;
				cell.Visible = show;
				cell.Invalidate (tabsheet);
			}
		}
		
		/// <summary>
		/// Selection order: the item equal to the stored styleClass; failing that, the first item
		/// without a dot; failing both, nothing stays selected after the clear.
		/// </summary>
		private void ResetStyleClasses ()
		{
			IEnumerable<string> styleClasses = IsEmbeddedType ? mObjectStyleClasses : mAStyleClasses;
			mStyleClass.Items.Clear ();
			foreach (string sc in styleClasses) {
				AddList (mStyleClass, sc, sc);
			}
			if (mStyleClass.Items.Count > 0) {
				string selectStyleClass = RootDialog.PropertyBag [new DialogPropertyPath (@"attribute", "styleClass")] as string;
				
				if (selectStyleClass != null) {
					for (int i = 0; i < mStyleClass.Items.Count; i++) {
						DialogItem item = mStyleClass.Items [i] as DialogItem;
						if (item != null) {
							string sc = item.Value as string;
							if (sc != null && sc == selectStyleClass) {
								mStyleClass.SelectedIndex = i;
								return;
							}
						}
					}
				}
				
				for (int i = 0; i < mStyleClass.Items.Count; i++) {
					DialogItem item = mStyleClass.Items [i] as DialogItem;
					if (item != null) {
						string sc = item.Value as string;
						if (sc != null && sc.IndexOf ('.') == -1) {
							mStyleClass.SelectedIndex = i;
							return;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The recent list is kept newest first, so the dropdown shows the latest file at the top.
		/// </summary>
		private void LoadRecentMovies ()
		{
			Registry registry = Registry;
			if (registry == null) {
				return;
			}
			mSource.Items.Clear ();
			foreach (string urlString in registry.GetStringList ("RecentMovies")) {
				mSource.Items.Add (urlString);
			}
		}
		
		/// <summary>
		/// After OK the dialog state is stored and OnUpdateUI rebuilds formats and tab pages before
		/// the preview reloads.
		/// </summary>
		protected void SelectFile ()
		{
			using (OpenFileDialog dialog = new OpenFileDialog ()) {
				dialog.RestoreDirectory = true;
				dialog.Filter = @"";
				AddFilterExtensionList (dialog, StringResources.Get (60, "All Supported File Types"), "mimov;miprj;mcmovie;mcmoviesys;mcmv");
				AddFilterExtension (dialog, StringResources.Get (61, "Mimic Movie"), "mimov");
				AddFilterExtension (dialog, StringResources.Get (62, "Mimic Movie Collection"), "miprj");
				AddFilterExtensionList (dialog, StringResources.Get (63, "Brightleaf Movie"), "mcmovie;mcmv");
				AddFilterExtensionList (dialog, StringResources.Get (64, "Brightleaf Movie Player Movie System"), "mcmoviesys;mcmv");
				
				RestoreFileDialog (dialog, "SelectMovieFile");
				
				if (dialog.ShowDialog (this) == DialogResult.OK) {
					mSource.Text = dialog.FileName;
					StoreFileDialog (dialog, "SelectMovieFile");
					OnUpdateUI (mSource);
					LoadPreview ();
				}
			}
		}
		
		protected void LoadPreview ()
		{
			IUrl url = new Url (mSource.Text);
			
			// Project files are previewed through their first movie; an unresolved or missing file
			// passes null to the preview.
			if (url.HasExtensionIn ("mmprj;miprj")) {
				url = MimicClient.GetProjectFirstMovie (url);
			}
			
			if (url != null && url.DoesFileExist ()) {
				mMoviePreview.Load (url);
			} else {
				mMoviePreview.Load (null);
			}
		}
		
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}
		
		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button mBrowse;
		private System.Windows.Forms.ComboBox mSource;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox mPreview;
		private System.Windows.Forms.TextBox mTooltip;
		private System.Windows.Forms.Label mToolTipLabel;
		private System.Windows.Forms.TextBox mLinkText;
		private System.Windows.Forms.Label mLinkTextLabel;
		private System.Windows.Forms.ComboBox mType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox mStyleClass;
		private System.Windows.Forms.Label label2;
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mBrowse = new System.Windows.Forms.Button();
			this.mSource = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.mPreview = new System.Windows.Forms.PictureBox();
			this.mTooltip = new System.Windows.Forms.TextBox();
			this.mToolTipLabel = new System.Windows.Forms.Label();
			this.mLinkText = new System.Windows.Forms.TextBox();
			this.mLinkTextLabel = new System.Windows.Forms.Label();
			this.mType = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.mStyleClass = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mPreview)).BeginInit();
			this.SuspendLayout();
			// 
			// mBrowse
			// 
			this.mBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.mBrowse.Location = new System.Drawing.Point(593, 12);
			this.mBrowse.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
			this.mBrowse.Name = "mBrowse";
			this.mBrowse.Size = new System.Drawing.Size(27, 22);
			this.mBrowse.TabIndex = 2;
			this.mBrowse.Text = "...";
			// 
			// mSource
			// 
			this.mSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mSource.Location = new System.Drawing.Point(122, 12);
			this.mSource.Name = "mSource";
			this.mSource.Size = new System.Drawing.Size(465, 21);
			this.mSource.TabIndex = 1;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.mPreview);
			this.groupBox1.Location = new System.Drawing.Point(12, 118);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(608, 323);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Preview";
			// 
			// mPreview
			// 
			this.mPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mPreview.Location = new System.Drawing.Point(15, 20);
			this.mPreview.Name = "mPreview";
			this.mPreview.Size = new System.Drawing.Size(587, 297);
			this.mPreview.TabIndex = 0;
			this.mPreview.TabStop = false;
			// 
			// mTooltip
			// 
			this.mTooltip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mTooltip.Location = new System.Drawing.Point(122, 92);
			this.mTooltip.Name = "mTooltip";
			this.mTooltip.Size = new System.Drawing.Size(498, 20);
			this.mTooltip.TabIndex = 10;
			// 
			// mToolTipLabel
			// 
			this.mToolTipLabel.AutoSize = true;
			this.mToolTipLabel.Location = new System.Drawing.Point(24, 95);
			this.mToolTipLabel.Name = "mToolTipLabel";
			this.mToolTipLabel.Size = new System.Drawing.Size(62, 13);
			this.mToolTipLabel.TabIndex = 9;
			this.mToolTipLabel.Text = "Screen Tip:";
			this.mToolTipLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mLinkText
			// 
			this.mLinkText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mLinkText.Location = new System.Drawing.Point(122, 66);
			this.mLinkText.Name = "mLinkText";
			this.mLinkText.Size = new System.Drawing.Size(498, 20);
			this.mLinkText.TabIndex = 8;
			// 
			// mLinkTextLabel
			// 
			this.mLinkTextLabel.AutoSize = true;
			this.mLinkTextLabel.Location = new System.Drawing.Point(24, 69);
			this.mLinkTextLabel.Name = "mLinkTextLabel";
			this.mLinkTextLabel.Size = new System.Drawing.Size(54, 13);
			this.mLinkTextLabel.TabIndex = 7;
			this.mLinkTextLabel.Text = "Link Text:";
			this.mLinkTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mType
			// 
			this.mType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mType.Location = new System.Drawing.Point(122, 39);
			this.mType.Name = "mType";
			this.mType.Size = new System.Drawing.Size(135, 21);
			this.mType.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(24, 42);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(49, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Format:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(263, 42);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(99, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Style Class:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// mStyleClass
			// 
			this.mStyleClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mStyleClass.Location = new System.Drawing.Point(368, 39);
			this.mStyleClass.Name = "mStyleClass";
			this.mStyleClass.Size = new System.Drawing.Size(135, 21);
			this.mStyleClass.TabIndex = 6;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(24, 15);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(26, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "File:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LinkToMimicMovieDialog
			// 
			this.ClientSize = new System.Drawing.Size(632, 453);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.mStyleClass);
			this.Controls.Add(this.mToolTipLabel);
			this.Controls.Add(this.mLinkTextLabel);
			this.Controls.Add(this.mTooltip);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mLinkText);
			this.Controls.Add(this.mType);
			this.Controls.Add(this.mBrowse);
			this.Controls.Add(this.mSource);
			this.Controls.Add(this.groupBox1);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(640, 480);
			this.Name = "LinkToMimicMovieDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "General";
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mPreview)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
