/*
 * Lists recently used Mimic movie collections or movies, read from the current user's registry, in
 * a grid, and shows a movie preview of the chosen row. The two radio buttons decide which registry
 * list LoadTable reads. LoadProjects or LoadMovies turn the stored strings into a reversed UrlList
 * and pass it to LoadUrls. LoadUrls fills the grid, stores each Url in its row's Tag and selects
 * the first row. Each selection change runs LoadPreview, and OK stays enabled only while the
 * selected row carries a Url.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.MoviePlayerKit;
using S = TELTATRO.MimicFlareIntegrationKit.StringResources;

namespace TELTATRO.MimicFlareIntegrationKit
{
	public class QuickPickMimicMovieDialog : Dialog
	{
		#region Public properties
		
		public IUrl SourceUrl {
			get { return mSourceUrl; }
			set { mSourceUrl = value; }
		}

		#endregion

		#region Constructors and destructors

		public QuickPickMimicMovieDialog()
		{
			InitializeComponent();
			HelpSystemCSHID = "Quick_Pick_TorbeTra_Mimic_Movie_Dialog";
			// Both radio buttons get "savevalue"; OnDialogInit forces the collection option only
			// when neither is checked by the time it runs.
			SetControlProperty(mSelectProject, "savevalue", true);
			SetControlProperty(mSelectMovie, "savevalue", true);
            // GetSelectedUrl casts GetControl(mTable) to Url, so the table's value has to come
            // from the row Tag that LoadUrls sets.
            SetControlProperty(mTable, "valueColumn", "rowTag");
		}
		
		#endregion
		#region Methods

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();
			mSelectProject.Text = S.Get(56, "Select Recent Mimic Movie Collection");
			mSelectMovie.Text = S.Get(5, "Select Recent Mimic Movie");
			Text = S.Get(7, "Quick Pick TorbeTra Mimic Movie");
			mCancel.Text = SharedStrings.DialogCancel;
			mOK.Text = SharedStrings.DialogOK;
			groupBox1.Text = S.Get(6, "Preview");
		}
		
		/// <summary>
		/// Clicking either radio button reloads the grid from the other registry list; returning
		/// true marks the click as handled here.
		/// </summary>
		protected override bool OnControlClicked(Control c)
		{
			if (c == mSelectProject) {
				LoadTable();
				return true;
			} else if (c == mSelectMovie) {
				LoadTable();
				return true;
            }
			return base.OnControlClicked(c);
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);
			mTable.AllowUserToDeleteRows = false;
			mTable.AllowUserToResizeColumns = false;
			mTable.AllowUserToAddRows = false;
			mTable.AllowUserToResizeRows = false;
			mTable.BorderStyle = BorderStyle.Fixed3D;
			mTable.MultiSelect = false;
			mTable.RowHeadersVisible = false;
			mTable.BackgroundColor = Color.White;
			// With the grid color equal to the white background, the cell lines disappear.
			mTable.GridColor = mTable.BackgroundColor;
			mTable.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            mTable.CellDoubleClick += new DataGridViewCellEventHandler(AcceptOnDoubleClick);
			DataGridViewTextBoxColumn nameColumn = new DataGridViewTextBoxColumn();
			nameColumn.Name = "File";
			nameColumn.HeaderText = S.Get(1, "File");
			nameColumn.ReadOnly = true;
			nameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			mTable.Columns.Add(nameColumn);
			DataGridViewTextBoxColumn pathColumn = new DataGridViewTextBoxColumn();
			pathColumn.Name = "Path";
			pathColumn.HeaderText = S.Get(2, "Path");
			pathColumn.ReadOnly = true;
			pathColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			mTable.Columns.Add(pathColumn);
			// The File and Path columns size to their content, and this Fill column takes the
			// remaining width, so the grid has no empty area on the right.
			DataGridViewTextBoxColumn fillerColumn = new DataGridViewTextBoxColumn();
			fillerColumn.Name = "Filler";
			fillerColumn.HeaderText = "";
			fillerColumn.ReadOnly = true;
			fillerColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			mTable.Columns.Add(fillerColumn);
			// mMoviePreview exists only from here on; LoadPreview uses it, so the grid must not be
			// loaded before this step.
			mMoviePreview = new MoviePreviewControl();
			ReplaceControl(mPreview, mMoviePreview);
			if (mSelectProject.Checked == false && mSelectMovie.Checked == false) {
				mSelectProject.Checked = true;
			}
			// Runs after the three columns exist, because LoadUrls adds rows with cell values for
			// them.
			LoadTable();
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
		}

		protected override void OnSelectedIndexChanged(Control c)
		{
			if (c == mTable) {
				LoadPreview();
			}
			base.OnSelectedIndexChanged(c);
		}

		protected override void OnUpdateUI(Control c)
		{
			// The placeholder row added by LoadUrls has no Tag, so when nothing is found, OK stays
			// disabled.
			mOK.Enabled = GetControl(mTable) != null && GetSelectedUrl() != null;
			base.OnUpdateUI(c);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);
		}

		public IUrl GetSelectedUrl()
		{
			// A null value from the table casts to null, which callers treat as "no choice".
			return (Url)GetControl(mTable);
		}

		protected void LoadTable()
		{
			if (mSelectProject.Checked) {
				LoadProjects();
			} else if (mSelectMovie.Checked) {
				LoadMovies();
			}
		}

		protected void LoadProjects()
		{
            PropertyPath path = new PropertyPath();
            path.Add("CurrentUser");
            path.Add("Software");
            path.Add("TorbeTra Software");
            path.Add("Mimic");
			path.Add("MimicMdiEditor");
			path.Add("RecentProjects");
			// The using block releases the registry handle once the string list has been read.
			using (Registry registry = new Registry(path)) {
				StringList sl = registry.GetStringList();
				UrlList urls = new UrlList(sl);
				urls.Reverse();	// The registry list was added with the latest added first, so we inverse the order to get the latest added in the end of the table.
				LoadUrls(urls);
			}
		}

		protected void LoadMovies()
		{
            PropertyPath path = new PropertyPath();
            path.Add("CurrentUser");
            path.Add("Software");
            path.Add("TorbeTra Software");
            path.Add("Mimic");
			path.Add("MimicMovieEditor");
			path.Add("RecentFiles");
			using (Registry registry = new Registry(path)) {
				StringList sl = registry.GetStringList();
				UrlList urls = new UrlList(sl);
				urls.Reverse();	// The registry list was added with the latest added first, so we inverse the order to get the latest added in the end of the table.
				LoadUrls(urls);
			}
		}

		/// <summary>
		/// Rows whose file no longer exists are skipped; with three stored entries, one of them
		/// deleted, the grid shows two rows.
		/// </summary>
		protected void LoadUrls(UrlList urls)
		{
			ClearList(mTable);
			foreach (Url url in urls) {
				if (url.DoesFileExist()) {
					DataGridViewRow row = AddRow(mTable, url.Name, url.ToFolder().ToFileSystemPath());
					row.Tag = url;
				}
			}
			// The placeholder row keeps Rows[0] valid for the selection below, even when no file
			// was found.
			if (mTable.Rows.Count == 0) {
				AddRow(mTable, S.Get(3, "(Found no recent files)"));
			}
			mTable.ClearSelection();
			mTable.Rows[0].Selected = true;
			LoadPreview();
		}

		protected void LoadPreview()
		{
			IUrl url = GetSelectedUrl();
			if (url == null) {
				mMoviePreview.Load(null);
				return;
			}
			// A collection file is not previewed directly; it is replaced by its first movie,
			// which may be null.
			if (url.HasExtensionIn("mmprj;miprj")) {
				url = MimicClient.GetProjectFirstMovie(url);
			}
			if (url == null) {
				mMoviePreview.Load(null);
				return;
			}
			// Checked again because the first movie of a collection may point to a missing file.
			if (url.DoesFileExist()) {
				mMoviePreview.Load(url);
			} else {
				mMoviePreview.Load(null);
			}
		}

		#endregion

		#region Events

		#endregion

		#region Fields

		/// <summary>
		/// Set in OnDialogInit in place of the mPreview PictureBox, and null before that.
		/// </summary>
		private MoviePreviewControl mMoviePreview;

		private IUrl mSourceUrl;
		private IContainer components = null;
		private System.Windows.Forms.Button mCancel;
		private System.Windows.Forms.Button mOK;
		private System.Windows.Forms.RadioButton mSelectProject;
		private System.Windows.Forms.RadioButton mSelectMovie;
		private GroupBox groupBox1;
		private PictureBox mPreview;
		private DataGridView mTable;

		#endregion

		/// <summary>
		/// Disposes the designer container only on an explicit Dispose, not from the finalizer
		/// path.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mCancel = new System.Windows.Forms.Button();
            this.mOK = new System.Windows.Forms.Button();
            this.mSelectProject = new System.Windows.Forms.RadioButton();
            this.mSelectMovie = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.mPreview = new System.Windows.Forms.PictureBox();
            this.mTable = new System.Windows.Forms.DataGridView();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mPreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mTable)).BeginInit();
            this.SuspendLayout();
            // 
            // mCancel
            // 
            this.mCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancel.Location = new System.Drawing.Point(475, 261);
            this.mCancel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new System.Drawing.Size(79, 23);
            this.mCancel.TabIndex = 5;
            this.mCancel.Text = "Cancel";
            // 
            // mOK
            // 
            this.mOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mOK.Location = new System.Drawing.Point(393, 261);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(75, 23);
            this.mOK.TabIndex = 4;
            this.mOK.Text = "OK";
            // 
            // mSelectProject
            // 
            this.mSelectProject.AutoSize = true;
            this.mSelectProject.Location = new System.Drawing.Point(11, 12);
            this.mSelectProject.Name = "mSelectProject";
            this.mSelectProject.Size = new System.Drawing.Size(204, 17);
            this.mSelectProject.TabIndex = 0;
            this.mSelectProject.TabStop = true;
            this.mSelectProject.Tag = "Project";
            this.mSelectProject.Text = "Select Recent Mimic Movie Collection";
            this.mSelectProject.UseVisualStyleBackColor = true;
            // 
            // mSelectMovie
            // 
            this.mSelectMovie.AutoSize = true;
            this.mSelectMovie.Location = new System.Drawing.Point(11, 35);
            this.mSelectMovie.Name = "mSelectMovie";
            this.mSelectMovie.Size = new System.Drawing.Size(155, 17);
            this.mSelectMovie.TabIndex = 1;
            this.mSelectMovie.TabStop = true;
            this.mSelectMovie.Tag = "Movie";
            this.mSelectMovie.Text = "Select Recent Mimic Movie";
            this.mSelectMovie.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.mPreview);
            this.groupBox1.Location = new System.Drawing.Point(284, 52);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(270, 204);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Preview";
            // 
            // mPreview
            // 
            this.mPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mPreview.Location = new System.Drawing.Point(22, 32);
            this.mPreview.Name = "mPreview";
            this.mPreview.Size = new System.Drawing.Size(231, 154);
            this.mPreview.TabIndex = 0;
            this.mPreview.TabStop = false;
            // 
            // mTable
            // 
            this.mTable.AllowUserToAddRows = false;
            this.mTable.AllowUserToDeleteRows = false;
            this.mTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mTable.Location = new System.Drawing.Point(13, 58);
            this.mTable.Name = "mTable";
            this.mTable.Size = new System.Drawing.Size(256, 197);
            this.mTable.TabIndex = 2;
            // 
            // QuickPickMimicMovieDialog
            // 
            this.ClientSize = new System.Drawing.Size(566, 294);
            this.Controls.Add(this.mTable);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.mSelectMovie);
            this.Controls.Add(this.mSelectProject);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mCancel);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(574, 328);
            this.Name = "QuickPickMimicMovieDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Quick Pick TorbeTra Mimic Movie";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mPreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mTable)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
