namespace TELTATRO.MimicFlareIntegrationKit
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	using System.ComponentModel;
	using TELTATRO.AppKit;
	using TELTATRO.CoreKit;
	
	// ------------------------------------------------------------------------------------------------------------------------

	public class PurchaseMimicDialog : Dialog
	{
		private IUrl mMessageUrl;

		public IUrl MessageUrl {
			get { return mMessageUrl; }
			set { mMessageUrl = value; }
		}

		// --------------------------------------------------------------------------------------------------------------------

		public PurchaseMimicDialog ()
		{
			// Note that the Form Editor (in Visual Studio) will not always update the Form's
			// InitializeComponent method properly after making modifications. It is a better
			// idea to make modifications directly to the InitializeComponent method (or a 
			// separate function) and keep the Form Editor closed. When changes are made to
			// the form using the Form Editor, make sure to diff against the version from
			// source control.
			InitializeComponent();
			
			// Default page shown in the embedded browser; set MessageUrl before the dialog
			// initializes to show another page, since navigation happens only once in
			// OnDialogInit.
			mMessageUrl = new Url("applanguage:Misc/TorbeTraMimicIntegration.htm");
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();

			// Replaces the designer title with the localized one; falls back to the literal when
			// resource 8 is missing.
			Text = StringResources.Get(8, "Brightleaf Mimic");
			
			// The single button is both AcceptButton and CancelButton with DialogResult.Cancel, so
			// closing always reports Cancel whatever its caption says.
			mOK.Text = SharedStrings.DialogOK;
		}
		
		// --------------------------------------------------------------------------------------------------------------------
		
		protected override bool OnControlClicked (Control c)
		{
			return base.OnControlClicked (c);
		}

		protected override void OnDialogInit (EventArgs e)
		{
			base.OnDialogInit (e);
			// Navigation waits for dialog init so a MessageUrl assigned after construction is
			// still used. A null MessageUrl throws here.
			mBrowserPanel.WebBrowser.Navigate (mMessageUrl.ToString());
		}
		
		protected override void OnDialogVisible (EventArgs e)
		{
			base.OnDialogVisible (e);
		}
		
		protected override void OnSelectedIndexChanged (Control c)
		{
			base.OnSelectedIndexChanged (c);
		}

		protected override void OnUpdateUI (Control c)
		{
			base.OnUpdateUI(c);
		}

		protected override void OnValidateInput (CancelEventArgs e)
		{
			base.OnValidateInput (e);
		}

		// Form overrides dispose to clean up the component list.
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button mOK;

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mOK = new System.Windows.Forms.Button();
			this.mBrowserPanel = new TELTATRO.AppKit.WebBrowser.WebBrowserPanel();
			this.SuspendLayout();
			// 
			// mOK
			// 
			this.mOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mOK.Location = new System.Drawing.Point(479, 318);
			this.mOK.Name = "mOK";
			this.mOK.Size = new System.Drawing.Size(75, 23);
			this.mOK.TabIndex = 15;
			this.mOK.Text = "OK";
			// 
			// mBrowserPanel
			// 
			this.mBrowserPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mBrowserPanel.Location = new System.Drawing.Point(13, 13);
			this.mBrowserPanel.MinimumSize = new System.Drawing.Size(20, 20);
			this.mBrowserPanel.Name = "mBrowserPanel";
			this.mBrowserPanel.Size = new System.Drawing.Size(541, 293);
			this.mBrowserPanel.TabIndex = 16;
			// 
			// PurchaseMimicDialog
			// 
			this.AcceptButton = this.mOK;
			this.CancelButton = this.mOK;
			this.ClientSize = new System.Drawing.Size(566, 353);
			this.Controls.Add(this.mBrowserPanel);
			this.Controls.Add(this.mOK);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(434, 176);
			this.Name = "PurchaseMimicDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Brightleaf Mimic";
			this.ResumeLayout(false);
		}
		#endregion
		private TELTATRO.AppKit.WebBrowser.WebBrowserPanel mBrowserPanel;
	}

	// ------------------------------------------------------------------------------------------------------------------------
}
