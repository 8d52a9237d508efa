/*
 * Shows each call reported by the VisaRM callback object as a row in a list, and lets the user
 * copy, save, print or log those rows. The constructor subscribes ExecuteCommand to the callback's
 * event, and Dispose removes it. ExecuteCommand splits each call string into a duration and a
 * command, drops the oldest rows beyond MAX_ITEM_COUNT, appends the new row and may also write it
 * to a log file. Whether capture is on is stored as the StartCallMonitor value under a per-user
 * registry key; the Start and Stop handlers write it, and Dispose resets it to "0" if capture is
 * still on. Printing passes text from menuItemPrint_Click to PrintDocument_PrintPage through
 * m_strCallMonitorData, which each page consumes line by line.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Threading;
using VisaRM;

namespace CallMonitor
{
	/// <summary>
	///  Tek VISA Call Monitor
	/// </summary>
	public class CallMonitorForm : System.Windows.Forms.Form
	{
		#region Variable Declarations
		/// <summary>
		/// The callback object. IVisaCallback holds the same instance seen through its callbacks
		/// interface, and the event is attached through that interface.
		/// </summary>
		private VisaRM.VisaRMClass VisaRMShared = null;
		private VisaRMCallbacks IVisaCallback = null;
		/// <summary>
		/// Kept so Dispose can remove the same delegate the constructor added.
		/// </summary>
		private	_IVisaRMCallbacksEvents_ExecuteCommandProcEventHandler CommandProc = null;

		internal CCallMonitor listViewCallMonitor;
		private System.Windows.Forms.ColumnHeader Timestamp;
		private System.Windows.Forms.ColumnHeader ElapsedTime;
		private System.Windows.Forms.ColumnHeader ParametersData;

		private System.Windows.Forms.MainMenu     mainMenu;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.MenuItem menuItemPrint;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemEdit;
		private System.Windows.Forms.MenuItem menuItemCopy;
		private System.Windows.Forms.MenuItem menuItemCopyCommandData;
		private System.Windows.Forms.MenuItem menuItemCopySelected;
		private System.Windows.Forms.MenuItem menuItemClear;
		private System.Windows.Forms.MenuItem menuItemRun;
		private System.Windows.Forms.MenuItem menuItemStartCapture;
		private System.Windows.Forms.MenuItem menuItemStopCapture;
		private System.Windows.Forms.MenuItem menuItemOutputFilter;
		private System.Windows.Forms.MenuItem menuItemVisaOnly;
		private System.Windows.Forms.MenuItem menuItemTVCVISA;
		private System.Windows.Forms.MenuItem menuItemShowVisaEvents;
		private System.Windows.Forms.MenuItem menuItemTools;
		private System.Windows.Forms.MenuItem menuItemTalkerListener;
		private System.Windows.Forms.MenuItem menuItemInstrumentManager;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.MenuItem menuItemHelpMenu;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItemCustomerSupport;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.PictureBox pictureBoxTekLogo;

		/// <summary>
		/// True while capture is on; Dispose uses it to write "0" back to the registry.
		/// </summary>
		private bool	m_bState					= false;
		/// <summary>
		/// Last duration and command parsed by ExecuteCommand; these fields keep their values
		/// between calls.
		/// </summary>
		private string	m_strDuration				= null;
		private string	m_strCommand				= null;
		/// <summary>
		/// Set only when the constructor had to create StartCallMonitor, so that Dispose deletes it
		/// again.
		/// </summary>
		private bool    m_bRegistryKeyCreated		= false;
        private System.Windows.Forms.ContextMenu callMonitorContextMenu;
        private System.Windows.Forms.MenuItem menuItemContextMenuCopyAll;
        private System.Windows.Forms.MenuItem menuItemContextMenuCopyParameters;
        private System.Windows.Forms.MenuItem menuItemContextMenuCopySelected;
        private System.Windows.Forms.MenuItem menuItemContextMenuClear;
        /// <summary>
        /// Text waiting to be printed; menuItemPrint_Click fills it, and each
        /// PrintDocument_PrintPage call removes the lines it printed.
        /// </summary>
        private string m_strCallMonitorData = null;
		/// <summary>
		/// Install folder used for the help file, the log file and the programs started from the
		/// Tools menu.
		/// </summary>
		private const string strTekVisaPath	  = @"C:\VXIPNP\WinNT\TekVISA\Bin\";
		private const string strHelpfile         = strTekVisaPath + @"Call_Monitor.chm";
		private const string strLogFilePath      = strTekVisaPath + @"CallMonitor.log";
        private System.Windows.Forms.MenuItem menuItemLogToFile;
        
        /// <summary>
        /// Colour passed to AppendList for each new row.
        /// </summary>
        public Color m_DisplayColor = Color.Black;
        /// <summary>
        /// When true, ExecuteCommand also writes each call to m_strLogFilename.
        /// </summary>
        public bool  m_bLogToFile   = false;
        /// <summary>
        /// Writer on the log file; in this form only Ctrl+L leaves it open, and WriteToLogFile
        /// replaces it for every entry.
        /// </summary>
        public StreamWriter fp;
        /// <summary>
        /// Records whether logging was switched on through the Log To File toggle;
        /// menuItemOptions_Click compares it with m_bLogToFile.
        /// </summary>
        private bool  m_bfpCreated = false;
        
        /// <summary>
        /// Upper bound on the number of list rows; as a ushort it can be at most 65535, and the
        /// Options dialog can replace it.
        /// </summary>
        public ushort MAX_ITEM_COUNT = 32767;
        public string m_strLogFilename = strLogFilePath;		
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion Variable Declarations
		
		#region Initialization
		public CallMonitorForm()
		{
			// Runs first so that listViewCallMonitor exists before the subscription below lets any
			// call reach ExecuteCommand.
			InitializeComponent();

			// StartCallMonitor is created as "0" when absent; Dispose removes a value created here.
			Microsoft.Win32.RegistryKey RegHKCU = Microsoft.Win32.Registry.CurrentUser;
			// CreateSubKey opens the key or creates it, so the later OpenSubKey calls in the
			// capture handlers find it.
			Microsoft.Win32.RegistryKey RegTekVISASubKey = RegHKCU.CreateSubKey("Software\\Zalrotor\\TekVisa\\Preferences");
			if(RegTekVISASubKey.GetValue("StartCallMonitor") == null)
			{
				RegTekVISASubKey.SetValue("StartCallMonitor", "0");
				m_bRegistryKeyCreated = true;
			}
			RegTekVISASubKey.Close();
			RegHKCU.Close();

			//
			// Subscribe to VISA PTY
			//
			VisaRMShared = new VisaRMClass();
			// The same object, assigned to its callbacks interface to reach the ExecuteCommandProc
			// event.
			IVisaCallback = VisaRMShared;
			CommandProc = new _IVisaRMCallbacksEvents_ExecuteCommandProcEventHandler(ExecuteCommand);
			// From here on, each call reported by the callback object runs ExecuteCommand.
			IVisaCallback.ExecuteCommandProc += CommandProc;
		}

		protected override void Dispose(bool disposing)
		{
			//
			// Unsubscribe from VISA PTY and set StartCallMonitor to 0 when form is closed
			//
			if (disposing)
			{
				try
				{
					// Errors on removal are ignored so that disposal still reaches the registry
					// reset below.
					IVisaCallback.ExecuteCommandProc -= CommandProc;
				}
				catch (System.Exception)
				{}
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// This part runs for both values of disposing.
			Microsoft.Win32.RegistryKey RegHKCU = Microsoft.Win32.Registry.CurrentUser;
			Microsoft.Win32.RegistryKey RegTekVISASubKey = RegHKCU.OpenSubKey("Software\\Zalrotor\\TekVisa\\Preferences", true);
			// A value that this instance created is removed, leaving the key as it was found.
			if(m_bRegistryKeyCreated == true)
			{
				RegTekVISASubKey.DeleteValue("StartCallMonitor");
				m_bRegistryKeyCreated = false;
			}
			if(m_bState == true)
			{
				RegTekVISASubKey.SetValue("StartCallMonitor", "0");
				m_bState	= false;
			}
			RegTekVISASubKey.Close();
			RegHKCU.Close();
			
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the list with its three columns, the context menu, the main menu with its
		/// handlers, and the logo; the copy and clear items start disabled.
		/// </summary>
		void InitializeComponent() 
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CallMonitorForm));
			this.listViewCallMonitor = new CallMonitor.CCallMonitor();
			this.Timestamp = new System.Windows.Forms.ColumnHeader();
			this.ElapsedTime = new System.Windows.Forms.ColumnHeader();
			this.ParametersData = new System.Windows.Forms.ColumnHeader();
            this.callMonitorContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItemContextMenuCopyAll = new System.Windows.Forms.MenuItem();
            this.menuItemContextMenuCopyParameters = new System.Windows.Forms.MenuItem();
            this.menuItemContextMenuCopySelected = new System.Windows.Forms.MenuItem();
            this.menuItemContextMenuClear = new System.Windows.Forms.MenuItem();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItemFile = new System.Windows.Forms.MenuItem();
            this.menuItemSave = new System.Windows.Forms.MenuItem();
            this.menuItemPrint = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemEdit = new System.Windows.Forms.MenuItem();
            this.menuItemCopy = new System.Windows.Forms.MenuItem();
            this.menuItemCopyCommandData = new System.Windows.Forms.MenuItem();
            this.menuItemCopySelected = new System.Windows.Forms.MenuItem();
            this.menuItemClear = new System.Windows.Forms.MenuItem();
            this.menuItemLogToFile = new System.Windows.Forms.MenuItem();
            this.menuItemRun = new System.Windows.Forms.MenuItem();
            this.menuItemStartCapture = new System.Windows.Forms.MenuItem();
            this.menuItemStopCapture = new System.Windows.Forms.MenuItem();
            this.menuItemOutputFilter = new System.Windows.Forms.MenuItem();
            this.menuItemVisaOnly = new System.Windows.Forms.MenuItem();
            this.menuItemTVCVISA = new System.Windows.Forms.MenuItem();
            this.menuItemShowVisaEvents = new System.Windows.Forms.MenuItem();
            this.menuItemTools = new System.Windows.Forms.MenuItem();
            this.menuItemTalkerListener = new System.Windows.Forms.MenuItem();
            this.menuItemInstrumentManager = new System.Windows.Forms.MenuItem();
            this.menuItemOptions = new System.Windows.Forms.MenuItem();
            this.menuItemHelpMenu = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemCustomerSupport = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.pictureBoxTekLogo = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // listViewCallMonitor
            // 
            this.listViewCallMonitor.AllowColumnReorder = true;
            this.listViewCallMonitor.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Timestamp,
            this.ElapsedTime,
            this.ParametersData});
            this.listViewCallMonitor.ContextMenu = this.callMonitorContextMenu;
            this.listViewCallMonitor.Font = new System.Drawing.Font("Arial", 10F);
            this.listViewCallMonitor.FullRowSelect = true;
            this.listViewCallMonitor.Location = new System.Drawing.Point(8, 8);
            this.listViewCallMonitor.Name = "listViewCallMonitor";
            this.listViewCallMonitor.Size = new System.Drawing.Size(664, 232);
            this.listViewCallMonitor.TabIndex = 0;
            this.listViewCallMonitor.View = System.Windows.Forms.View.Details;
            this.listViewCallMonitor.ContextMenuChanged += new System.EventHandler(this.listViewCallMonitor_ContextMenuChanged);
            this.listViewCallMonitor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewCallMonitor_MouseUp);
            // 
            // Timestamp
            // 
            this.Timestamp.Text = "Timestamp";
            this.Timestamp.Width = 180;
            // 
            // ElapsedTime
            // 
            this.ElapsedTime.Text = "Elapsed Time";
            this.ElapsedTime.Width = 100;
            // 
            // ParametersData
            // 
            this.ParametersData.Text = "Parameters / Data";
            this.ParametersData.Width = 375;
            // 
            // callMonitorContextMenu
            // 
            this.callMonitorContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemContextMenuCopyAll,
            this.menuItemContextMenuCopyParameters,
            this.menuItemContextMenuCopySelected,
            this.menuItemContextMenuClear});
            // 
            // menuItemContextMenuCopyAll
            // 
            this.menuItemContextMenuCopyAll.Enabled = false;
            this.menuItemContextMenuCopyAll.Index = 0;
            this.menuItemContextMenuCopyAll.Text = "Copy &All                              Ctrl+A";
            this.menuItemContextMenuCopyAll.Click += new System.EventHandler(this.menuItemContextMenuCopyAll_Click);
            // 
            // menuItemContextMenuCopyParameters
            // 
            this.menuItemContextMenuCopyParameters.Enabled = false;
            this.menuItemContextMenuCopyParameters.Index = 1;
            this.menuItemContextMenuCopyParameters.Text = "Copy Parameters / &Data    Ctrl+D";
            this.menuItemContextMenuCopyParameters.Click += new System.EventHandler(this.menuItemContextMenuCopyParameters_Click);
            // 
            // menuItemContextMenuCopySelected
            // 
            this.menuItemContextMenuCopySelected.Enabled = false;
            this.menuItemContextMenuCopySelected.Index = 2;
            this.menuItemContextMenuCopySelected.Text = "Copy &Selected                    Ctrl+S";
            this.menuItemContextMenuCopySelected.Click += new System.EventHandler(this.menuItemContextMenuCopySelected_Click);
            // 
            // menuItemContextMenuClear
            // 
            this.menuItemContextMenuClear.Enabled = false;
            this.menuItemContextMenuClear.Index = 3;
            this.menuItemContextMenuClear.Text = "Clea&r                                   Ctrl+Del";
            this.menuItemContextMenuClear.Click += new System.EventHandler(this.menuItemContextMenuClear_Click);
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile,
            this.menuItemEdit,
            this.menuItemRun,
            this.menuItemTools,
            this.menuItemHelpMenu});
            // 
            // menuItemFile
            // 
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSave,
            this.menuItemPrint,
            this.menuItemExit});
            this.menuItemFile.Text = "&File";
            // 
            // menuItemSave
            // 
            this.menuItemSave.Index = 0;
            this.menuItemSave.Text = "&Save...";
            this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
            // 
            // menuItemPrint
            // 
            this.menuItemPrint.Index = 1;
            this.menuItemPrint.Text = "&Print...";
            this.menuItemPrint.Click += new System.EventHandler(this.menuItemPrint_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 2;
            this.menuItemExit.Text = "E&xit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemEdit
            // 
            this.menuItemEdit.Index = 1;
            this.menuItemEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemCopy,
            this.menuItemCopyCommandData,
            this.menuItemCopySelected,
            this.menuItemClear,
            this.menuItemLogToFile});
            this.menuItemEdit.Text = "&Edit";
            this.menuItemEdit.Popup += new System.EventHandler(this.menuItemEdit_Popup);
            // 
            // menuItemCopy
            // 
            this.menuItemCopy.Enabled = false;
            this.menuItemCopy.Index = 0;
            this.menuItemCopy.Text = "Copy &All                              Ctrl+A";
            this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
            // 
            // menuItemCopyCommandData
            // 
            this.menuItemCopyCommandData.Enabled = false;
            this.menuItemCopyCommandData.Index = 1;
            this.menuItemCopyCommandData.Text = "Copy Parameters / &Data    Ctrl+D";
            this.menuItemCopyCommandData.Click += new System.EventHandler(this.menuItemCopyCommandData_Click);
            // 
            // menuItemCopySelected
            // 
            this.menuItemCopySelected.Enabled = false;
            this.menuItemCopySelected.Index = 2;
            this.menuItemCopySelected.Text = "Copy &Selected                    Ctrl+S";
            this.menuItemCopySelected.Click += new System.EventHandler(this.menuItemCopySelected_Click);
            // 
            // menuItemClear
            // 
            this.menuItemClear.Enabled = false;
            this.menuItemClear.Index = 3;
            this.menuItemClear.Text = "Clea&r                                   Ctrl+Del";
            this.menuItemClear.Click += new System.EventHandler(this.menuItemClear_Click);
            // 
            // menuItemLogToFile
            // 
            this.menuItemLogToFile.Index = 4;
            this.menuItemLogToFile.Text = "&Log To File                          Ctrl+L";
            this.menuItemLogToFile.Click += new System.EventHandler(this.menuItemLogToFile_Click);
            // 
            // menuItemRun
            // 
            this.menuItemRun.Index = 2;
            this.menuItemRun.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemStartCapture,
            this.menuItemStopCapture,
            this.menuItemOutputFilter,
            this.menuItemShowVisaEvents});
            this.menuItemRun.Text = "&Run";
            this.menuItemRun.Popup += new System.EventHandler(this.menuItemRun_Popup);
            // 
            // menuItemStartCapture
            // 
            this.menuItemStartCapture.Index = 0;
            this.menuItemStartCapture.Text = "Start Capture";
            this.menuItemStartCapture.Click += new System.EventHandler(this.menuItemStartCapture_Click);
            // 
            // menuItemStopCapture
            // 
            this.menuItemStopCapture.Checked = true;
            this.menuItemStopCapture.Index = 1;
            this.menuItemStopCapture.Text = "Stop Capture";
            this.menuItemStopCapture.Click += new System.EventHandler(this.menuItemStopCapture_Click);
            // 
            // menuItemOutputFilter
            // 
            this.menuItemOutputFilter.Index = 2;
            this.menuItemOutputFilter.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemVisaOnly,
            this.menuItemTVCVISA});
            this.menuItemOutputFilter.Text = "Output Filter";
            this.menuItemOutputFilter.Visible = false;
            // 
            // menuItemVisaOnly
            // 
            this.menuItemVisaOnly.Index = 0;
            this.menuItemVisaOnly.Text = "VISA Only";
            // 
            // menuItemTVCVISA
            // 
            this.menuItemTVCVISA.Index = 1;
            this.menuItemTVCVISA.Text = "TVC && VISA";
            // 
            // menuItemShowVisaEvents
            // 
            this.menuItemShowVisaEvents.Index = 3;
            this.menuItemShowVisaEvents.Text = "Show Visa Events";
            this.menuItemShowVisaEvents.Visible = false;
            // 
            // menuItemTools
            // 
            this.menuItemTools.Index = 3;
            this.menuItemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemTalkerListener,
            this.menuItemInstrumentManager,
            this.menuItemOptions});
            this.menuItemTools.Text = "&Tools";
            // 
            // menuItemTalkerListener
            // 
            this.menuItemTalkerListener.Index = 0;
            this.menuItemTalkerListener.Text = "Talker &Listener";
            this.menuItemTalkerListener.Click += new System.EventHandler(this.menuItemTalkerListener_Click);
            // 
            // menuItemInstrumentManager
            // 
            this.menuItemInstrumentManager.Index = 1;
            this.menuItemInstrumentManager.Text = "&Instrument Manager";
            this.menuItemInstrumentManager.Click += new System.EventHandler(this.menuItemInstrumentManager_Click);
            // 
            // menuItemOptions
            // 
            this.menuItemOptions.Index = 2;
            this.menuItemOptions.Text = "&Options...";
            this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
            // 
            // menuItemHelpMenu
            // 
            this.menuItemHelpMenu.Index = 4;
            this.menuItemHelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemHelp,
            this.menuItemCustomerSupport,
            this.menuItemAbout});
            this.menuItemHelpMenu.Text = "&Help";
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 0;
            this.menuItemHelp.Text = "Call Monitor Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemCustomerSupport
            // 
            this.menuItemCustomerSupport.Index = 1;
            this.menuItemCustomerSupport.Text = "Customer Support";
            this.menuItemCustomerSupport.Click += new System.EventHandler(this.menuItemCustomerSupport_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 2;
            this.menuItemAbout.Text = "&About Call Monitor...";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // pictureBoxTekLogo
            // 
            this.pictureBoxTekLogo.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxTekLogo.Enabled = false;
            this.pictureBoxTekLogo.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold);
            this.pictureBoxTekLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxTekLogo.Image")));
            this.pictureBoxTekLogo.Location = new System.Drawing.Point(560, 248);
            this.pictureBoxTekLogo.Name = "pictureBoxTekLogo";
            this.pictureBoxTekLogo.Size = new System.Drawing.Size(110, 24);
            this.pictureBoxTekLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxTekLogo.TabIndex = 7;
            this.pictureBoxTekLogo.TabStop = false;
            // 
            // CallMonitorForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(680, 327);
            this.Controls.Add(this.pictureBoxTekLogo);
            this.Controls.Add(this.listViewCallMonitor);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.Name = "CallMonitorForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "OpenChoice Call Monitor";
            this.Load += new System.EventHandler(this.CallMonitorForm_Load);
            this.Resize += new System.EventHandler(this.CallMonitorForm_Resize);
            this.ResumeLayout(false);

		}
		#endregion Initialization

		#region Main
		/// <summary>
		///  Main Entry Point
		/// </summary>
		[STAThread]
		static void Main( ) 
		{
			// Runs the message loop until the form closes or menuItemExit_Click calls
			// Application.Exit.
			Application.Run( new CallMonitorForm() );
			
		}
		#endregion Main

		#region Event handling
		private void CallMonitorForm_Load(object sender, EventArgs e)
		{
			// Double buffering, with all painting done in WM_PAINT, reduces flicker as rows are
			// added.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle (ControlStyles.AllPaintingInWmPaint, true);

			// Prepares the list and then starts capture at once, which writes "1" to
			// StartCallMonitor on every launch.
			listViewCallMonitor.Initialize();
			menuItemStartCapture_Click(sender, e);
		}

		private void CallMonitorForm_Resize(object sender, EventArgs e)
		{
			
			// The list is resized first so the logo can be placed against its new edges: 110 is
			// the logo's width, so its right edge lines up with the list's, 2 pixels below it.
			listViewCallMonitor.ResizeList();

			pictureBoxTekLogo.Left = listViewCallMonitor.Right - 110;
			pictureBoxTekLogo.Top = listViewCallMonitor.Bottom + 2;

		}

		// To get local time 
		static internal string GetCurrentTime()
		{
			// Builds the short date, the short time, then zero-padded seconds and milliseconds;
			// second 7 and millisecond 45 end the string with "07.045". The short formats follow
			// the current culture.
			DateTime dt = DateTime.Now;
			return dt.ToShortDateString() + " " + dt.ToShortTimeString() + " " + dt.Second.ToString().PadLeft(2,'0') + "." + dt.Millisecond.ToString().PadLeft(3,'0');
		}

		// Method to handle the callback fired by VISA PTY 0 event
		public void ExecuteCommand(string CommandString)
		{
			// Create delimeter string
			string delimiterString = " ,:";
			// Splitting with a count of 2 cuts only at the first space, comma or colon: "1.5
			// viRead(x, 10)" gives "1.5" and "viRead(x, 10)", keeping the later comma.
			char[] delimit = delimiterString.ToCharArray();
			string[] strCommandParts = null;
			
			// Split command into duration and command string
			strCommandParts = CommandString.Split(delimit,2);
			// The first part becomes the duration and the second the command; with only one part,
			// just m_strDuration changes.
			int i = 0;
			foreach(string s in strCommandParts)
			{
				if(i == 0)
					m_strDuration = s;
				else if(i == 1)
					m_strCommand = s;
				i++;
			}
			
			//check if listview contains max items allowed
			//if it does, remove earlier entries as per limit specified
			while(listViewCallMonitor.Items.Count >= MAX_ITEM_COUNT)
			{
				// The oldest entries are dropped until the new one fits, so a lowered limit
				// trims the list when the next entry arrives.
				listViewCallMonitor.Items[0].Remove();
			}
			// The timestamp is taken when the call arrives here, not from the callback string.
			listViewCallMonitor.AppendList(GetCurrentTime(), m_strDuration, m_strCommand, m_DisplayColor);

			//If Dump File is open, write command to file							
			if(m_bLogToFile == true)
			{
				// GetCurrentTime is called again, so the logged time can differ slightly from the
				// one shown in the list.
				string strLogToFile = "Time: " + GetCurrentTime() + " Duration: " + m_strDuration + " Command: " + m_strCommand;
				WriteToLogFile(strLogToFile);
			}
		}

		private void menuItemStartCapture_Click(object sender, System.EventArgs e) 
		{
			Microsoft.Win32.RegistryKey RegHKCU = Microsoft.Win32.Registry.CurrentUser;
			Microsoft.Win32.RegistryKey RegTekVISASubKey = RegHKCU.OpenSubKey("Software\\Zalrotor\\TekVisa\\Preferences", true);
			// Writes "1" to the shared flag; OpenSubKey relies on the key the constructor created.
			RegTekVISASubKey.SetValue("StartCallMonitor", "1");
			menuItemStartCapture.Checked = true;
			menuItemStopCapture.Checked = false;
			m_bState = true;
			RegTekVISASubKey.Close();
			RegHKCU.Close();
		}

		private void menuItemStopCapture_Click(object sender, System.EventArgs e) 
		{
			Microsoft.Win32.RegistryKey RegHKCU = Microsoft.Win32.Registry.CurrentUser;
			Microsoft.Win32.RegistryKey RegTekVISASubKey = RegHKCU.OpenSubKey("Software\\Zalrotor\\TekVisa\\Preferences", true);
			// The reverse of starting capture: writes "0" and clears m_bState, so Dispose has
			// nothing to reset.
			RegTekVISASubKey.SetValue("StartCallMonitor", "0");
			menuItemStartCapture.Checked = false;
			menuItemStopCapture.Checked = true;
			m_bState = false;
			RegTekVISASubKey.Close();
			RegHKCU.Close();
		}

		private void menuItemRun_Popup(object sender, System.EventArgs e)
		{
			// Re-syncs the two check marks with m_bState each time the Run menu opens.
			if(m_bState)
			{
				menuItemStartCapture.Checked = true;
				menuItemStopCapture.Checked = false;
			}
			else
			{
				menuItemStartCapture.Checked = false;
				menuItemStopCapture.Checked = true;
			}
		}

		//Method to copy input string to clipboard
		internal bool CopyToClipboard(string strData)
		{
			bool bStatus = false;
			
			// Empty text returns false and leaves the clipboard unchanged.
			if(strData.Length != 0)
			{
				IDataObject objData;
				objData = new DataObject();
				objData.SetData(DataFormats.Text, strData);
				// The true argument keeps the text on the clipboard after this program exits.
				Clipboard.SetDataObject(objData, true);
				bStatus = true;
			}
			return bStatus;
		}

		private void menuItemContextMenuCopyParameters_Click(object sender, System.EventArgs e) 
		{
			string strCopyData = "";
			// CopyCommandData fills strCopyData and returns whether there was anything to copy;
			// only then is the clipboard touched.
			if(listViewCallMonitor.CopyCommandData(out strCopyData) == true)
				CopyToClipboard(strCopyData);
		}

		private void menuItemContextMenuCopyAll_Click(object sender, System.EventArgs e) 
		{
			string strCopyData = "";
			if(listViewCallMonitor.CopyAll(out strCopyData) == true)
				CopyToClipboard(strCopyData);
		}

		private void menuItemContextMenuCopySelected_Click(object sender, System.EventArgs e) 
		{
			string strCopyData = "";
			if(listViewCallMonitor.CopySelected(out strCopyData) == true)
				CopyToClipboard(strCopyData);
		}

		private void menuItemContextMenuClear_Click(object sender, System.EventArgs e) 
		{
			// Clears all rows and disables every copy and clear item in both menus, since nothing
			// is left to act on.
			listViewCallMonitor.Items.Clear();
			menuItemContextMenuCopyAll.Enabled = false;
			menuItemContextMenuCopyParameters.Enabled = false;
			menuItemContextMenuCopySelected.Enabled = false;
			menuItemContextMenuClear.Enabled = false;
			menuItemCopy.Enabled = false;
			menuItemCopyCommandData.Enabled = false;
			menuItemCopySelected.Enabled = false;
			menuItemClear.Enabled = false;
		}

		private void listViewCallMonitor_ContextMenuChanged(object sender, System.EventArgs e)
		{
			// Copy All is enabled only when rows exist.
			if(listViewCallMonitor.Items.Count > 0)
				menuItemContextMenuCopyAll.Enabled = true;
		}

		/// <summary>
		/// The Edit menu items reuse the context menu handlers, so both menus act the same.
		/// </summary>
		private void menuItemCopy_Click(object sender, System.EventArgs e) 
		{
			menuItemContextMenuCopyAll_Click(sender, e);
		}

		private void menuItemCopyCommandData_Click(object sender, System.EventArgs e) 
		{
			menuItemContextMenuCopyParameters_Click(sender, e);
		}

        private void menuItemCopySelected_Click(object sender, System.EventArgs e) 
		{
			menuItemContextMenuCopySelected_Click(sender, e);
		}

		private void menuItemClear_Click(object sender, System.EventArgs e) 
		{
			menuItemContextMenuClear_Click(sender, e);
		}

        private void listViewCallMonitor_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A right-click with rows present enables the context items, with Copy Selected
			// enabled only when some row is selected.
			if(e.Button.Equals(MouseButtons.Right) && listViewCallMonitor.Items.Count > 0)
			{
				menuItemContextMenuCopyAll.Enabled = true;
				menuItemContextMenuCopyParameters.Enabled = true;
				if(listViewCallMonitor.SelectedItems.Count > 0)
					menuItemContextMenuCopySelected.Enabled = true;
				else
					menuItemContextMenuCopySelected.Enabled = false;
				menuItemContextMenuClear.Enabled = true;
			}
		}	

		private void menuItemEdit_Popup(object sender, System.EventArgs e)
		{
			// The Edit menu items are recomputed from the row and selection counts each time the
			// menu opens.
			if(listViewCallMonitor.Items.Count > 0)
			{
				menuItemCopy.Enabled = true;
				menuItemCopyCommandData.Enabled = true;
				if(listViewCallMonitor.SelectedItems.Count > 0)
					menuItemCopySelected.Enabled = true;
				else
					menuItemCopySelected.Enabled = false;
				menuItemClear.Enabled = true;
			}
			else
			{
				menuItemCopy.Enabled = false;
				menuItemCopyCommandData.Enabled = false;
				menuItemCopySelected.Enabled = false;
				menuItemClear.Enabled = false;
			}
		}
		
		//Main Menu event handlers
		private void menuItemSave_Click(object sender, System.EventArgs e) 
		{
			if(listViewCallMonitor.Items.Count < 1)
			{
				MessageBox.Show("No Data to Save");
				return;
			}
			SaveFileDialog saveFileDlg = new SaveFileDialog();
			saveFileDlg.Filter = "Call Monitor Data (*.txt)|*.txt";
			saveFileDlg.FilterIndex = 2;
			saveFileDlg.RestoreDirectory = true;
			string strCallMonitorData;
			// CopyAll runs before the dialog opens; if it returns false, no dialog appears.
			if(listViewCallMonitor.CopyAll(out strCallMonitorData))
			{
				if(saveFileDlg.ShowDialog() == DialogResult.OK)
				{
					// FileMode.Create replaces an existing file of the same name.
					FileStream fs = new FileStream(saveFileDlg.FileName, FileMode.Create);
					StreamWriter writeStream = new StreamWriter(fs);
					
					if(strCallMonitorData != null && strCallMonitorData.Length != 0)
						writeStream.Write(strCallMonitorData);
					
					writeStream.Close();
					fs.Close();
					writeStream = null;
					fs = null;
				}
			}
			else
			{
				MessageBox.Show("No Data to Save");
				saveFileDlg = null;
			}
		}

		private void menuItemPrint_Click(object sender, System.EventArgs e) 
		{
			if(listViewCallMonitor.Items.Count < 1)
			{
				MessageBox.Show("No Data to Print");
				return;
			}
			PrintDialog printDlg = new PrintDialog();
			printDlg.PrinterSettings = new PrinterSettings();
			printDlg.Document = new PrintDocument();
			printDlg.Document.PrintPage += new PrintPageEventHandler(this.PrintDocument_PrintPage);
			printDlg.Document.DefaultPageSettings.Landscape = true;
			
			// When rows are selected, the dialog offers the Selection range and preselects it.
			int nSelectionCount = listViewCallMonitor.SelectedIndices.Count;
			if(nSelectionCount != 0)
			{
				printDlg.AllowSelection = true;
				printDlg.PrinterSettings.PrintRange = PrintRange.Selection;
			}
			if(printDlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// m_strCallMonitorData is the buffer that PrintDocument_PrintPage reads; it
					// holds either the selected rows or all rows.
					m_strCallMonitorData = "";
					bool bStatus = false;
					if(printDlg.AllowSelection && printDlg.PrinterSettings.PrintRange == PrintRange.Selection)
						bStatus = listViewCallMonitor.CopySelected(out m_strCallMonitorData);
					else
						bStatus = listViewCallMonitor.CopyAll(out m_strCallMonitorData);
					
					// With nothing to print, the dialog is disposed and Print is not called.
					if(bStatus == false)
					{
						printDlg.Dispose();
						return;
					}
					// Print raises PrintPage once per page until HasMorePages is false; any
					// exception is shown in a message box.
					printDlg.Document.Print();
				}
				catch(System.Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
				finally
				{
					printDlg.Dispose();
				}
			}
			else
				printDlg.Dispose();
		}
		
		/// <summary>
		/// Prints as many lines of m_strCallMonitorData as fit between the margins and leaves the
		/// rest there for the next page.
		/// </summary>
		private void PrintDocument_PrintPage(object sender,	PrintPageEventArgs ev) {
			Font myFont = new Font("Arial", 10);
			
			float linesPerPage = 0, yPos = 0;
			int count = 0;
			float leftMargin = ev.MarginBounds.Left;
			float topMargin = ev.MarginBounds.Top;
			string line = null;
			// Lines per page is the margin height divided by the font height; 700 over 16 gives
			// 43.75, so count runs from 0 to 43.
			linesPerPage = ev.MarginBounds.Height / myFont.GetHeight(ev.Graphics);
			string strData = m_strCallMonitorData;

			//Print each line of the file.
			while (count < linesPerPage && ((line = GetLine(strData, out m_strCallMonitorData)) != null)) 
			{
				// The remainder returned by GetLine becomes the input for the next line.
				strData = m_strCallMonitorData;
				yPos = topMargin + (count * myFont.GetHeight(ev.Graphics));
				ev.Graphics.DrawString (line, myFont, Brushes.Black,
					leftMargin, yPos, new StringFormat());
				count++;
			}
			
			//if more lines exist, print another page.
			if (line != null && m_strCallMonitorData.Length > 0)
				ev.HasMorePages = true;
			else
				ev.HasMorePages = false;
			myFont.Dispose();
		}

		/// <summary>
		/// Returns the text before the first '\n', without the newline or the character just before
		/// it, and puts the rest in strDataOut; "ab\r\ncd\r\n" returns "ab" and leaves "cd\r\n".
		/// Empty input returns null, which ends the print loop.
		/// </summary>
		private string GetLine(string strDataIn, out string strDataOut)
		{
			string strLine = "";
			strDataOut = "";
			if(strDataIn.Length == 0)
				return null;
			int nIndex = strDataIn.IndexOf('\n');
			if(nIndex != -1)
			{
				strLine = strDataIn.Substring(0, nIndex - 1);
				strDataOut = strDataIn.Remove(0, nIndex + 1);
			}
			return strLine;
		}

		private void menuItemExit_Click(object sender, System.EventArgs e) 
		{
			Application.Exit();
		}

		private void menuItemTalkerListener_Click(object sender, System.EventArgs e) 
		{
			// Starts the tool through the shell from the install folder; the wait cursor shows
			// during the start, and a message reports a failure.
			System.Diagnostics.Process procCtrl = new System.Diagnostics.Process();
			procCtrl.StartInfo.UseShellExecute = true;
			procCtrl.StartInfo.FileName = strTekVisaPath + "TalkerListener.exe";
			try
			{
				Cursor = Cursors.WaitCursor;
				procCtrl.Start();
			}
			catch
			{
				Cursor = Cursors.Default;
				MessageBox.Show("Could Not Start Talker Listener");
				procCtrl = null;
			}
			Cursor = Cursors.Default;
		}

		private void menuItemInstrumentManager_Click(object sender, System.EventArgs e) 
		{
			// Same pattern as the Talker Listener item, for the instrument manager.
			System.Diagnostics.Process procCtrl = new System.Diagnostics.Process();
			procCtrl.StartInfo.UseShellExecute = true;
			procCtrl.StartInfo.FileName = strTekVisaPath + "TekInstrMgr.exe";
			try
			{
				Cursor = Cursors.WaitCursor;
				procCtrl.Start();
			}
			catch
			{
				Cursor = Cursors.Default;
				MessageBox.Show("Could Not Start Instrument Manager");
				procCtrl = null;
			}
			Cursor = Cursors.Default;
		}

		private void menuItemOptions_Click(object sender, System.EventArgs e) 
		{
			Options objOptions = new Options(this);
			// Only an OK result applies the new list size and logging settings.
			if((objOptions.ShowDialog()).Equals(DialogResult.OK))
			{
				MAX_ITEM_COUNT = objOptions.m_nMaxListSize;
				// The logging flag is on but was not set through the toggle, so the check is
				// cleared and the toggle below turns logging on and sets m_bfpCreated.
				if(m_bLogToFile == true)
				{
					if(m_bfpCreated == false)
					{
						menuItemLogToFile.Checked = false;
						menuItemLogToFile_Click(sender, e);
					}
				}
				else
				{
					// Logging was turned off while the toggle had it on, so fp is closed, the
					// check is set so the toggle turns logging off, and the dialog's log file name
					// is taken.
					if(m_bfpCreated == true)
					{
						if(fp != null)
							fp.Close();
						menuItemLogToFile.Checked = true;
						m_strLogFilename = objOptions.m_strLogFilename;			
						menuItemLogToFile_Click(sender, e);
					}
				}
			}
			objOptions.Dispose();
		}

		private void ShowHelp(string strKeyword)
		{
			// Opens the help file at a keyword; both help menu items pass an empty one.
			Help.ShowHelp(this, strHelpfile, strKeyword);
		}

		private void menuItemHelp_Click(object sender, System.EventArgs e) 
		{
			ShowHelp("");
		}

		private void menuItemCustomerSupport_Click(object sender, System.EventArgs e) 
		{
			ShowHelp("");
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e) 
		{
			About objAbout = new About();
			objAbout.ShowDialog();
			objAbout.Dispose();
		}

		private void menuItemLogToFile_Click(object sender, System.EventArgs e)
		{
			// Turning logging on sets only the flags, since WriteToLogFile opens the file for each
			// entry; turning it off closes any open writer.
			if(menuItemLogToFile.Checked.Equals(false))
			{
				menuItemLogToFile.Checked = true;
				m_bLogToFile = true;
				m_bfpCreated = true;
			}
			else
			{
				menuItemLogToFile.Checked = false;
				m_bfpCreated = false;
				if(m_bLogToFile == true)
				{
					if(fp != null)
						fp.Close();
					m_bLogToFile = false;
				}
			}
		}
		#endregion Event handling

		#region Private / Internal Methods
		//Method to write Call Monitor data to a file
		public bool WriteToLogFile(string s)
		{
			// The file is opened, flushed and closed for every entry, so each line is on disk as
			// soon as it is written. An fp still open, as Ctrl+L leaves it, is closed first so the
			// file can be opened again; fp is then replaced.
			if(fp != null)
				fp.Close();
			fp = File.AppendText(m_strLogFilename);
			if(fp != null)
			{
				fp.WriteLine(s);
				fp.Flush();
				fp.Close();
			}
			return true;
		}
		protected override bool ProcessCmdKey( ref Message msg, 
			Keys keyData )   
		{
			// Shortcuts are handled here before the focused control sees them; handled keys return
			// true.
			switch(keyData)
			{
				case Keys.Control | Keys.A:
					string strCopyAll = "";
					if(listViewCallMonitor.CopyAll(out strCopyAll) == true)
						CopyToClipboard(strCopyAll);
					break;

				case Keys.Control | Keys.D:
					string strCopyCommandData = "";
					if(listViewCallMonitor.CopyCommandData(out strCopyCommandData) == true)
						CopyToClipboard(strCopyCommandData);
					break;

				// Ctrl+C copies all rows, the same as Ctrl+A.
				case Keys.Control | Keys.C:
					string strCopy = "";
					if(listViewCallMonitor.CopyAll(out strCopy) == true)
						CopyToClipboard(strCopy);
					break;

				case Keys.Control | Keys.S:
					string strCopySelected = "";
					if(listViewCallMonitor.CopySelected(out strCopySelected) == true)
						CopyToClipboard(strCopySelected);
					break;

				// Keys.Back (8) is already a bit of Keys.Delete (46), so this case matches
				// Ctrl+Delete. Unlike the Clear menu item, it leaves the menu item states
				// unchanged.
				case Keys.Control | Keys.Back | Keys.Delete:
					listViewCallMonitor.Items.Clear();
					break;
				// Unlike the menu item, Ctrl+L also opens fp on the log file when logging is turned
				// on.
				case Keys.Control | Keys.L:
					if(menuItemLogToFile.Checked.Equals(false))
					{
						menuItemLogToFile.Checked = true;
						m_bLogToFile = true;
						// fp stays open until WriteToLogFile or a later toggle closes it.
						fp = File.AppendText(m_strLogFilename);
						m_bfpCreated = true;
					}
					else
					{
						menuItemLogToFile.Checked = false;
						m_bfpCreated = false;
						if(m_bLogToFile == true)
						{
							if(fp != null)
								fp.Close();
							m_bLogToFile = false;
						}
					}
					break;
				default:
					// Any other key goes to the default handling.
					return base.ProcessCmdKey(ref msg, keyData);
			}
			return true;
		}
		#endregion Private / Internal Methods
    }
}
