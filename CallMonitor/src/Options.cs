/*
 * Edits the display colour, list-size limit and file logging of a parent CallMonitorForm. The
 * parent-taking constructor copies the parent's settings into the controls. From then on the
 * logging check box writes to the parent at once and closes its fp when turned off. OK, by click
 * or Enter, runs StoreValue: it pushes the colour, validates the list size and, only if that
 * passes, stores the logging choice and file name. The accepted list size stays in m_nMaxListSize
 * and is not written to the parent here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace CallMonitor
{
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBoxOK;
		private System.Windows.Forms.PictureBox pictureBoxCancel;
		private System.Windows.Forms.Label labelOK;
		private System.Windows.Forms.Label labelCancel;
		private System.Windows.Forms.GroupBox groupBoxColors; 
		private System.Windows.Forms.PictureBox pictureBoxASCIIcolor;
		private System.Windows.Forms.ColorDialog DisplaycolorDialog;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	
		private System.Windows.Forms.CheckBox checkBoxLogToFile;
		private System.Windows.Forms.TextBox textBoxMaxListSize;
		private System.Windows.Forms.Label labelMaxListSize;
		/// <summary>
		/// Set only by the parent-taking constructor, and dereferenced by StoreValue and the
		/// check-box handler.
		/// </summary>
		internal CallMonitorForm m_parentForm;
		/// <summary>
		/// Starts at 1024 to match the text box's initial text; the parent-taking constructor
		/// overwrites it.
		/// </summary>
		public ushort m_nMaxListSize = 1024;
		private System.Windows.Forms.TextBox textBoxLogFilePath;
		private System.Windows.Forms.Button buttonFileOpen;
		/// <summary>
		/// Updated by the browse button and by OK with logging on; the parent's copy changes only
		/// on OK.
		/// </summary>
		public string m_strLogFilename;

		public Options()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Loads the parent's current settings into the controls.
		/// </summary>
		public Options(CallMonitorForm parentForm)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// This must be set before Checked is assigned, because that assignment can raise
			// CheckStateChanged, whose handler uses m_parentForm.
			m_parentForm = parentForm;

			pictureBoxASCIIcolor.BackColor = m_parentForm.m_DisplayColor;

			checkBoxLogToFile.Checked = m_parentForm.m_bLogToFile;

			// If the parent is logging, the Checked assignment fires CheckStateChanged, which
			// enables the controls. If it is not, Checked stays false and no event fires, so the
			// else branch below is what disables the path box and browse button.
			if(checkBoxLogToFile.CheckState.Equals(CheckState.Checked))
			{
				m_parentForm.m_bLogToFile = true;
				textBoxLogFilePath.Enabled = true;
				buttonFileOpen.Enabled = true;
			}
			else {
				textBoxLogFilePath.Enabled = false;
				buttonFileOpen.Enabled = false;
				if(m_parentForm.m_bLogToFile)
				{
					if(m_parentForm.fp != null)
						m_parentForm.fp.Close();
					m_parentForm.m_bLogToFile = false;
				}
			}

			// The parent's limit must fit a ushort.
			m_nMaxListSize = m_parentForm.MAX_ITEM_COUNT;
			// The text box's MaxLength of 5 allows up to "65535", the largest ushort.
			textBoxMaxListSize.Text = m_nMaxListSize.ToString();
			textBoxLogFilePath.Text = m_parentForm.m_strLogFilename;
			m_strLogFilename = m_parentForm.m_strLogFilename;
		}
		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Options));
			this.pictureBoxOK = new System.Windows.Forms.PictureBox();
			this.pictureBoxCancel = new System.Windows.Forms.PictureBox();
			this.labelOK = new System.Windows.Forms.Label();
			this.labelCancel = new System.Windows.Forms.Label();
			this.groupBoxColors = new System.Windows.Forms.GroupBox();
			this.pictureBoxASCIIcolor = new System.Windows.Forms.PictureBox();
			this.DisplaycolorDialog = new System.Windows.Forms.ColorDialog();
			this.checkBoxLogToFile = new System.Windows.Forms.CheckBox();
			this.textBoxMaxListSize = new System.Windows.Forms.TextBox();
			this.labelMaxListSize = new System.Windows.Forms.Label();
			this.textBoxLogFilePath = new System.Windows.Forms.TextBox();
			this.buttonFileOpen = new System.Windows.Forms.Button();
			this.groupBoxColors.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBoxOK
			// 
			this.pictureBoxOK.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxOK.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxOK.Image")));
			this.pictureBoxOK.Location = new System.Drawing.Point(139, 120);
			this.pictureBoxOK.Name = "pictureBoxOK";
			this.pictureBoxOK.Size = new System.Drawing.Size(50, 25);
			this.pictureBoxOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxOK.TabIndex = 8;
			this.pictureBoxOK.TabStop = false;
			this.pictureBoxOK.Click += new System.EventHandler(this.pictureBoxOK_Click);
			// 
			// pictureBoxCancel
			// 
			this.pictureBoxCancel.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxCancel.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxCancel.Image")));
			this.pictureBoxCancel.Location = new System.Drawing.Point(195, 120);
			this.pictureBoxCancel.Name = "pictureBoxCancel";
			this.pictureBoxCancel.Size = new System.Drawing.Size(50, 25);
			this.pictureBoxCancel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxCancel.TabIndex = 9;
			this.pictureBoxCancel.TabStop = false;
			this.pictureBoxCancel.Click += new System.EventHandler(this.pictureBoxCancel_Click);
			// 
			// labelOK
			// 
			this.labelOK.BackColor = System.Drawing.Color.Transparent;
			this.labelOK.Font = new System.Drawing.Font("Arial", 10F);
			this.labelOK.ForeColor = System.Drawing.Color.White;
			this.labelOK.Location = new System.Drawing.Point(139, 104);
			this.labelOK.Name = "labelOK";
			this.labelOK.Size = new System.Drawing.Size(50, 16);
			this.labelOK.TabIndex = 6;
			this.labelOK.Text = "OK";
			this.labelOK.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelCancel
			// 
			this.labelCancel.BackColor = System.Drawing.Color.Transparent;
			this.labelCancel.Font = new System.Drawing.Font("Arial", 10F);
			this.labelCancel.ForeColor = System.Drawing.Color.White;
			this.labelCancel.Location = new System.Drawing.Point(195, 104);
			this.labelCancel.Name = "labelCancel";
			this.labelCancel.Size = new System.Drawing.Size(50, 16);
			this.labelCancel.TabIndex = 7;
			this.labelCancel.Text = "Cancel";
			this.labelCancel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// groupBoxColors
			// 
			this.groupBoxColors.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(141)), ((System.Byte)(185)));
			this.groupBoxColors.Controls.Add(this.pictureBoxASCIIcolor);
			this.groupBoxColors.Font = new System.Drawing.Font("Arial", 10F);
			this.groupBoxColors.ForeColor = System.Drawing.Color.White;
			this.groupBoxColors.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.groupBoxColors.Location = new System.Drawing.Point(56, 8);
			this.groupBoxColors.Name = "groupBoxColors";
			this.groupBoxColors.Size = new System.Drawing.Size(104, 54);
			this.groupBoxColors.TabIndex = 10;
			this.groupBoxColors.TabStop = false;
			this.groupBoxColors.Text = "Display Color";
			// 
			// pictureBoxASCIIcolor
			// 
			this.pictureBoxASCIIcolor.BackColor = System.Drawing.SystemColors.WindowText;
			this.pictureBoxASCIIcolor.Location = new System.Drawing.Point(24, 24);
			this.pictureBoxASCIIcolor.Name = "pictureBoxASCIIcolor";
			this.pictureBoxASCIIcolor.Size = new System.Drawing.Size(56, 24);
			this.pictureBoxASCIIcolor.TabIndex = 0;
			this.pictureBoxASCIIcolor.TabStop = false;
			this.pictureBoxASCIIcolor.Click += new System.EventHandler(this.pictureBoxASCIIcolor_Click);
			// 
			// DisplaycolorDialog
			// 
			this.DisplaycolorDialog.AnyColor = true;
			// 
			// checkBoxLogToFile
			// 
			this.checkBoxLogToFile.BackColor = System.Drawing.Color.Transparent;
			this.checkBoxLogToFile.Font = new System.Drawing.Font("Arial", 10F);
			this.checkBoxLogToFile.ForeColor = System.Drawing.Color.White;
			this.checkBoxLogToFile.Location = new System.Drawing.Point(8, 72);
			this.checkBoxLogToFile.Name = "checkBoxLogToFile";
			this.checkBoxLogToFile.TabIndex = 11;
			this.checkBoxLogToFile.Text = "Log to File";
			this.checkBoxLogToFile.CheckStateChanged += new System.EventHandler(this.checkBoxLogToFile_CheckStateChanged);
			// 
			// textBoxMaxListSize
			// 
			this.textBoxMaxListSize.Location = new System.Drawing.Point(200, 32);
			this.textBoxMaxListSize.MaxLength = 5;
			this.textBoxMaxListSize.Name = "textBoxMaxListSize";
			this.textBoxMaxListSize.Size = new System.Drawing.Size(88, 20);
			this.textBoxMaxListSize.TabIndex = 12;
			this.textBoxMaxListSize.Text = "1024";
			// 
			// labelMaxListSize
			// 
			this.labelMaxListSize.BackColor = System.Drawing.Color.Transparent;
			this.labelMaxListSize.Font = new System.Drawing.Font("Arial", 10F);
			this.labelMaxListSize.ForeColor = System.Drawing.Color.White;
			this.labelMaxListSize.Location = new System.Drawing.Point(200, 16);
			this.labelMaxListSize.Name = "labelMaxListSize";
			this.labelMaxListSize.Size = new System.Drawing.Size(88, 16);
			this.labelMaxListSize.TabIndex = 13;
			this.labelMaxListSize.Text = "Max List Size";
			this.labelMaxListSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// textBoxLogFilePath
			// 
			this.textBoxLogFilePath.Location = new System.Drawing.Point(96, 72);
			this.textBoxLogFilePath.Name = "textBoxLogFilePath";
			this.textBoxLogFilePath.Size = new System.Drawing.Size(256, 20);
			this.textBoxLogFilePath.TabIndex = 14;
			this.textBoxLogFilePath.Text = "C:\\VXIpnp\\WINNT\\TekVISA\\Bin\\CallMonitor.log";
			// 
			// buttonFileOpen
			// 
			this.buttonFileOpen.Location = new System.Drawing.Point(352, 72);
			this.buttonFileOpen.Name = "buttonFileOpen";
			this.buttonFileOpen.Size = new System.Drawing.Size(24, 24);
			this.buttonFileOpen.TabIndex = 15;
			this.buttonFileOpen.Text = "...";
			this.buttonFileOpen.Click += new System.EventHandler(this.buttonFileOpen_Click);
			// 
			// Options
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(384, 154);
			this.Controls.Add(this.buttonFileOpen);
			this.Controls.Add(this.textBoxLogFilePath);
			this.Controls.Add(this.labelMaxListSize);
			this.Controls.Add(this.textBoxMaxListSize);
			this.Controls.Add(this.checkBoxLogToFile);
			this.Controls.Add(this.groupBoxColors);
			this.Controls.Add(this.pictureBoxOK);
			this.Controls.Add(this.pictureBoxCancel);
			this.Controls.Add(this.labelOK);
			this.Controls.Add(this.labelCancel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(208, 188);
			this.Name = "Options";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Call Monitor Options";
			this.groupBoxColors.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void pictureBoxASCIIcolor_Click(object sender, System.EventArgs e)
		{
			// The picture box only previews the colour; StoreValue copies it to the parent on OK.
			if(DisplaycolorDialog.ShowDialog() == DialogResult.OK)
				pictureBoxASCIIcolor.BackColor = DisplaycolorDialog.Color;
			
		}

		/// <summary>
		/// StoreValue returns true on invalid input, so the dialog stays open until the values are
		/// fixed.
		/// </summary>
		private void pictureBoxOK_Click(object sender, System.EventArgs e)
		{
			if(!StoreValue())
			{
				DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		/// <summary>
		/// The colour reaches the parent before validation, so it applies even when the list size
		/// is rejected. A failed parse leaves m_nMaxListSize at its previous value.
		/// </summary>
		private bool StoreValue()
		{
			bool bNotValidValue = false;
			m_parentForm.m_DisplayColor = pictureBoxASCIIcolor.BackColor;  
			try
			{
				// Empty text throws FormatException and "70000" throws OverflowException; the bare
				// catch handles both.
				m_nMaxListSize = ushort.Parse(textBoxMaxListSize.Text);
			}
			catch
			{
				MessageBox.Show("Not a Valid List Size");
					bNotValidValue = true;
			}
			// Negative and over-65535 input already fails the parse, so this only catches 0.
			if(m_nMaxListSize <= 0)
			{
				MessageBox.Show("Not a Valid List Size");
				bNotValidValue = true;
			}
			// The logging settings are applied only for a valid list size, although the colour was
			// already stored.
			if(!bNotValidValue)
			{
				if(checkBoxLogToFile.CheckState.Equals(CheckState.Checked))
				{
					m_parentForm.m_bLogToFile = true;
					textBoxLogFilePath.Enabled = true;
					buttonFileOpen.Enabled = true;
					// The typed or chosen file name reaches the parent only when logging is on.
					m_strLogFilename = textBoxLogFilePath.Text;
					m_parentForm.m_strLogFilename = m_strLogFilename;
				}
				else {
					// The check-box handler has usually already closed the file and cleared the
					// flag, so this branch is then skipped.
					if(m_parentForm.m_bLogToFile)
					{
						if(m_parentForm.fp != null)
							m_parentForm.fp.Close();
						m_parentForm.m_bLogToFile = false;
					}
					textBoxLogFilePath.Enabled = false;
					buttonFileOpen.Enabled = false;
				}
			}
			// The sense is inverted: true means the input was rejected, false means the values
			// were stored.
			return bNotValidValue;
		}

		private void pictureBoxCancel_Click(object sender, System.EventArgs e)
		{
			// The list size and typed path are dropped, but the colour is kept if an earlier OK
			// stored it while rejecting the list size.
			DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// This applies to the parent immediately, not on OK. Unchecking closes the parent's open
		/// log file, and Cancel does not restore it.
		/// </summary>
		private void checkBoxLogToFile_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(checkBoxLogToFile.CheckState.Equals(CheckState.Checked))
			{
				m_parentForm.m_bLogToFile = true;
				textBoxLogFilePath.Enabled = true;
				buttonFileOpen.Enabled = true;
			}
			else {
				if(m_parentForm.m_bLogToFile)
				{
					if(m_parentForm.fp != null)
						m_parentForm.fp.Close();
					m_parentForm.m_bLogToFile = false;
				}
				textBoxLogFilePath.Enabled = false;
				buttonFileOpen.Enabled = false;
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Enter and Escape stand in for the OK and Cancel pictures, which take no focus.
			if (keyData == Keys.Enter)
			{
				// If validation fails, a message box has been shown and the dialog stays open.
				pictureBoxOK_Click(this, System.EventArgs.Empty);
			}
			else if (keyData == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
				this.Close();
			}
			// The key is still passed to the base class after Enter or Escape has been handled.
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// The chosen path is put in the text box, which StoreValue passes to the parent.
		/// </summary>
		private void buttonFileOpen_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveDlg = new SaveFileDialog();
			
			saveDlg.InitialDirectory = textBoxLogFilePath.Text;
			saveDlg.Filter = "Call Monitor Log (*.log)|*.log" ;
			saveDlg.FileName = textBoxLogFilePath.Text;
			saveDlg.FilterIndex = 2 ;
			saveDlg.RestoreDirectory = true ;

			if(saveDlg.ShowDialog() == DialogResult.OK)
			{
				textBoxLogFilePath.Text = saveDlg.FileName;
				// StoreValue reads the text box again, so the text box is the value that reaches
				// the parent.
				m_strLogFilename = textBoxLogFilePath.Text;
			}
			saveDlg.Dispose();
		}
	}
}
