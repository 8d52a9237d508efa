/*
 * Drives the call-monitor window through its menu items, shortcut keys and private handlers, and
 * checks the list rows, clipboard text, log file, layout, printing, dialogs and the current user's
 * StartCallMonitor registry value. Each test runs its body through Ui.Run on the shared window
 * thread, with the standard input given for that test. It opens a form, reaches private fields and
 * methods by reflection where needed, and closes the form, directly or through Exit, before
 * returning. Several tests read StartCallMonitor before and after closing, so they rely on the
 * disabled test parallelization to keep that shared value stable.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CallMonitor;
using Microsoft.Win32;
using Xunit;

public class CallMonitorTests
{
	/// <summary>
	/// Returns null both when the preferences key is absent and when it lacks the value, so a null
	/// result cannot tell those two cases apart.
	/// </summary>
	static object StartCallMonitor()
	{
		using(RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Zalrotor\\TekVisa\\Preferences"))
			return key == null ? null : key.GetValue("StartCallMonitor");
	}

	/// <summary>
	/// Show gives no modal loop, so the test keeps control and must pump messages itself wherever
	/// it waits on posted work.
	/// </summary>
	static CallMonitorForm Open()
	{
		CallMonitorForm form = new CallMonitorForm();
		form.Show();
		return form;
	}

	/// <summary>
	/// Looks up the private menu field by name and clicks it, which runs the same Click handler a
	/// user's click would.
	/// </summary>
	static void Click(CallMonitorForm form, string strMenuItem)
	{
		Ui.Get<MenuItem>(form, strMenuItem).PerformClick();
	}

	static bool Checked(CallMonitorForm form, string strMenuItem)
	{
		return Ui.Get<MenuItem>(form, strMenuItem).Checked;
	}

	/// <summary>
	/// ProcessCmdKey is called directly with an empty message, so only the keys value decides which
	/// shortcut runs.
	/// </summary>
	static void Key(CallMonitorForm form, Keys keys)
	{
		Message msg = new Message();
		Ui.Call(form, "ProcessCmdKey", msg, keys);
	}

	/// <summary>
	/// The colour is set after construction but before Show, and the reported row is expected to
	/// carry it. Opening the form is expected to set StartCallMonitor to "1" and check Start
	/// Capture, and closing it is expected to set the value to "0".
	/// </summary>
	[Fact]
	public void StartTurnsCaptureOnAndReportedCallBecomesRow()
	{
		Ui.Run("0.0012 viWrite(0x2, \"*IDN?\")\n", delegate
		{
			CallMonitorForm form = new CallMonitorForm();
			form.m_DisplayColor = Color.Red;
			form.Show();
			Assert.Equal("1", StartCallMonitor());
			Assert.True(Checked(form, "menuItemStartCapture"));
			// Waits up to two seconds for the standard-input line to become a row; if it never
			// does, Items[0] below throws and fails the test.
			Ui.Pump(() => form.listViewCallMonitor.Items.Count > 0);
			ListViewItem item = form.listViewCallMonitor.Items[0];
			// The call text keeps its inner space, so the line is split only at its first
			// separator: "0.0012" and then the rest.
			Assert.Equal("0.0012", item.SubItems[1].Text);
			Assert.Equal("viWrite(0x2, \"*IDN?\")", item.SubItems[2].Text);
			Assert.Equal(Color.Red, item.ForeColor);
			form.Close();
			Assert.Equal("0", StartCallMonitor());
		});
	}

	[Fact]
	public void StopCaptureReportsNothingAndCloseRemovesCreatedValue()
	{
		// Deleting the value first means the form finds it absent on open; after Stop, Start, Stop
		// and Close the value is expected to be gone again rather than left at "0".
		using(RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Zalrotor\\TekVisa\\Preferences"))
			key.DeleteValue("StartCallMonitor", false);
		Ui.Run("0.0012 viClear(0x2)\n", delegate
		{
			CallMonitorForm form = Open();
			Click(form, "menuItemStopCapture");
			Assert.Equal("0", StartCallMonitor());
			Assert.True(Checked(form, "menuItemStopCapture"));
			Assert.False(Checked(form, "menuItemStartCapture"));
			// Runs the full two seconds, so the standard-input line has every chance to arrive
			// while StartCallMonitor is "0"; zero rows shows that it was dropped.
			Ui.Pump(() => false);
			Assert.Equal(0, form.listViewCallMonitor.Items.Count);
			Click(form, "menuItemStartCapture");
			Assert.Equal("1", StartCallMonitor());
			Click(form, "menuItemStopCapture");
			form.Close();
			Assert.Null(StartCallMonitor());
		});
	}

	[Fact]
	public void ExecuteCommandSplitsAndDropsOldestBeyondMaxListSize()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			form.MAX_ITEM_COUNT = 2;
			// A space, a comma and a colon are each accepted as the separator between duration and
			// call text.
			form.ExecuteCommand("0.1 viOpen(0x1)");
			form.ExecuteCommand("0.2,viClose(0x1)");
			form.ExecuteCommand("0.3:viRead(0x2, 5)");
			ListView.ListViewItemCollection items = form.listViewCallMonitor.Items;
			Assert.Equal(2, items.Count);
			Assert.Equal("0.2", items[0].SubItems[1].Text);
			Assert.Equal("viClose(0x1)", items[0].SubItems[2].Text);
			Assert.Equal("viRead(0x2, 5)", items[1].SubItems[2].Text);
			// Two rows are held when the limit drops to 1, so the next add must remove both old
			// rows; trimming continues until the count is within the limit, not just by one row.
			form.MAX_ITEM_COUNT = 1;
			form.ExecuteCommand("0.4 viClear(0x2)");
			Assert.Equal(1, items.Count);
			Assert.Equal("viClear(0x2)", items[0].SubItems[2].Text);
			form.Close();
		});
	}

	[Fact]
	public void CopyKeysAndClear()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			form.ExecuteCommand("0.1 viOpen(0x1)");
			form.ExecuteCommand("0.2 viClose(0x1)");
			// The first column holds a time the form sets when it adds a row, so the expected
			// clipboard text is built from the rows themselves.
			string strTime0 = form.listViewCallMonitor.Items[0].Text;
			string strTime1 = form.listViewCallMonitor.Items[1].Text;

			// Each row is copied as time, duration and call text, each followed by
			// space-tab-space, and every row ends with CRLF.
			Key(form, Keys.Control | Keys.A);
			Assert.Equal(strTime0 + " \t 0.1 \t viOpen(0x1) \t \r\n" + strTime1 + " \t 0.2 \t viClose(0x1) \t \r\n", Clipboard.GetText());
			// Overwriting the clipboard makes the next check prove that Ctrl+C wrote it, not
			// Ctrl+A.
			Clipboard.SetText("x");
			Key(form, Keys.Control | Keys.C);
			Assert.Equal(strTime0 + " \t 0.1 \t viOpen(0x1) \t \r\n" + strTime1 + " \t 0.2 \t viClose(0x1) \t \r\n", Clipboard.GetText());
			// Ctrl+D copies only the call text of every row; Ctrl+S copies only the selected rows.
			Key(form, Keys.Control | Keys.D);
			Assert.Equal("viOpen(0x1)\r\nviClose(0x1)\r\n", Clipboard.GetText());
			form.listViewCallMonitor.Items[1].Selected = true;
			Key(form, Keys.Control | Keys.S);
			Assert.Equal(strTime1 + " \t 0.2 \t viClose(0x1) \t \r\n", Clipboard.GetText());

			Key(form, Keys.Control | Keys.Delete);
			Assert.Equal(0, form.listViewCallMonitor.Items.Count);
			form.Close();
		});
	}

	[Fact]
	public void CopiesOfAnEmptyListOrSelectionGiveNothing()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			CCallMonitor list = form.listViewCallMonitor;
			string strData;
			// On an empty list CopyAll and CopyCommandData return false, and CopyCommandData still
			// sets its out string to empty.
			Assert.False(list.CopyAll(out strData));
			Assert.False(list.CopyCommandData(out strData));
			Assert.Equal("", strData);
			// With no separator the row is expected to get empty call text, so CopyCommandData
			// then returns true with just "\r\n", while CopySelected stays false because nothing
			// is selected.
			form.ExecuteCommand("0.1");
			Assert.False(list.CopySelected(out strData));
			Assert.True(list.CopyCommandData(out strData));
			Assert.Equal("\r\n", strData);
			Assert.False(form.CopyToClipboard(""));
			form.Close();
		});
	}

	[Fact]
	public void ContextMenuAndEditMenuFollowTheList()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			form.ExecuteCommand("0.1 viOpen(0x1)");
			// A right-button MouseUp is expected to set the context items from the list: Clear
			// enabled once a row exists, Copy Selected disabled with no selection.
			Ui.Call(form, "listViewCallMonitor_MouseUp", form.listViewCallMonitor, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
			Assert.True(Ui.Get<MenuItem>(form, "menuItemContextMenuClear").Enabled);
			Assert.False(Ui.Get<MenuItem>(form, "menuItemContextMenuCopySelected").Enabled);
			Click(form, "menuItemContextMenuClear");
			Assert.Equal(0, form.listViewCallMonitor.Items.Count);
			// No new MouseUp comes before this check, so the Clear handler itself must disable
			// Copy All when the list empties.
			Assert.False(Ui.Get<MenuItem>(form, "menuItemContextMenuCopyAll").Enabled);
			Ui.Call(form, "menuItemEdit_Popup", null, EventArgs.Empty);
			Assert.False(Ui.Get<MenuItem>(form, "menuItemCopy").Enabled);
			form.Close();
		});
	}

	[Fact]
	public void LogToFileFromMenuAndCtrlL()
	{
		Ui.Run("", delegate
		{
			// The private static default log path is deleted first and checked at the end, showing
			// that logging writes only to m_strLogFilename.
			string strFixedPath = (string)typeof(CallMonitorForm).GetField("strLogFilePath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			File.Delete(strFixedPath);
			CallMonitorForm form = Open();
			form.m_strLogFilename = Path.Combine(Path.GetTempPath(), "CallMonitorTest.log");
			File.Delete(form.m_strLogFilename);
			// Logging is turned on by the menu, off by the menu, on by Ctrl+L and off again, so
			// only calls 0.1 and 0.3 reach the file; each line is checked only after its leading
			// part.
			Click(form, "menuItemLogToFile");
			form.ExecuteCommand("0.1 viOpen(0x1)");
			Click(form, "menuItemLogToFile");
			form.ExecuteCommand("0.2 viLock(0x1)");
			Key(form, Keys.Control | Keys.L);
			form.ExecuteCommand("0.3 viClose(0x1)");
			Key(form, Keys.Control | Keys.L);
			form.Close();
			string[] lines = File.ReadAllLines(form.m_strLogFilename);
			File.Delete(form.m_strLogFilename);
			Assert.False(File.Exists(strFixedPath));
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(" Duration: 0.1 Command: viOpen(0x1)", lines[0]);
			Assert.EndsWith(" Duration: 0.3 Command: viClose(0x1)", lines[1]);
		});
	}

	[Fact]
	public void ColumnClickSortsAsText()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			form.ExecuteCommand("9 viOpen(0x1)");
			form.ExecuteCommand("10 viClose(0x1)");
			// The column sorts as text: "10" comes before "9" because '1' orders before '9'.
			Ui.Call(form.listViewCallMonitor, "OnColumnClick", new ColumnClickEventArgs(1));
			Assert.Equal("10", form.listViewCallMonitor.Items[0].SubItems[1].Text);
			Assert.Equal("9", form.listViewCallMonitor.Items[1].SubItems[1].Text);
			form.Close();
		});
	}

	[Fact]
	public void ResizeKeepsListAndLogoLaidOut()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			form.Size = new Size(900, 500);
			CCallMonitor list = form.listViewCallMonitor;
			PictureBox logo = Ui.Get<PictureBox>(form, "pictureBoxTekLogo");
			// Both gaps, 20 pixels on the right and 100 below, are measured from the outer form
			// size set just above, and the logo is expected right-aligned with the list, 2 pixels
			// under it.
			Assert.Equal(900 - list.Left - 20, list.Width);
			Assert.Equal(500 - list.Top - 100, list.Height);
			Assert.Equal(list.Right, logo.Right);
			Assert.Equal(list.Bottom + 2, logo.Top);
			form.Close();
		});
	}

	[Fact]
	public void PrintPagesThroughLines()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			form.ExecuteCommand("0.1 viOpen(0x1)");
			form.ExecuteCommand("0.2 viWrite(0x1)");
			form.ExecuteCommand("0.3 viClose(0x1)");
			string strData;
			form.listViewCallMonitor.CopyAll(out strData);
			// The copied text is placed in the private print buffer that the PrintPage handler
			// reads from.
			typeof(CallMonitorForm).GetField("m_strCallMonitorData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, strData);
			using(Bitmap page = new Bitmap(100, 100))
			using(Graphics graphics = Graphics.FromImage(page))
			{
				int nLineHeight = (int)Math.Ceiling(new Font("Arial", 10).GetHeight(graphics));
				// Margins two line heights tall cannot hold all three lines, so the first call
				// must ask for another page and the second must finish, which means the handler
				// keeps its place in the buffer between calls.
				Rectangle margins = new Rectangle(0, 0, 100, 2 * nLineHeight);
				PrintPageEventArgs ev = new PrintPageEventArgs(graphics, margins, margins, new PageSettings());
				Ui.Call(form, "PrintDocument_PrintPage", null, ev);
				Assert.True(ev.HasMorePages);
				ev = new PrintPageEventArgs(graphics, margins, margins, new PageSettings());
				Ui.Call(form, "PrintDocument_PrintPage", null, ev);
				Assert.False(ev.HasMorePages);
			}
			// Invoke writes GetLine's out argument back into args[1], which is how the rest after
			// the first CRLF is read.
			object[] args = new object[] { "a \t \r\nb", null };
			Assert.Equal("a \t ", Ui.Call(form, "GetLine", args));
			Assert.Equal("b", args[1]);
			args = new object[] { "b", null };
			Assert.Equal("", Ui.Call(form, "GetLine", args));
			Assert.Equal("", args[1]);
			// An empty buffer gives null rather than an empty line.
			Assert.Null(Ui.Call(form, "GetLine", "", null));
			form.Close();
		});
	}

	[Fact]
	public void OptionsSetsMaxListSizeAndColour()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			// The answer runs from inside the Options dialog's modal loop, before Click returns;
			// OK is expected to copy the size, colour, log flag and path into the form and tick
			// Log To File.
			Ui.OnNextDialog(delegate(Form options)
			{
				Ui.Get<TextBox>(options, "textBoxMaxListSize").Text = "5";
				Ui.Get<PictureBox>(options, "pictureBoxASCIIcolor").BackColor = Color.Blue;
				Ui.Get<CheckBox>(options, "checkBoxLogToFile").Checked = true;
				Ui.Get<TextBox>(options, "textBoxLogFilePath").Text = "Typed.log";
				Ui.Call(options, "pictureBoxOK_Click", null, EventArgs.Empty);
			});
			Click(form, "menuItemOptions");
			Assert.Equal(5, form.MAX_ITEM_COUNT);
			Assert.Equal(Color.Blue, form.m_DisplayColor);
			Assert.Equal("Typed.log", form.m_strLogFilename);
			Assert.True(Checked(form, "menuItemLogToFile"));
			form.Close();
		});
	}

	[Fact]
	public void OptionsRejectsInvalidListSize()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			int nMessages = 0;
			// "abc" and "0" each raise one message while the dialog stays open, and Enter with "0"
			// still in the box raises a third; every message needs its own OnNextDialog set before
			// the call that opens it.
			Ui.OnNextDialog(delegate(Form options)
			{
				foreach(string strSize in new string[] { "abc", "0" })
				{
					Ui.Get<TextBox>(options, "textBoxMaxListSize").Text = strSize;
					Ui.OnNextDialog(delegate(Form message) { nMessages++; message.Close(); });
					Ui.Call(options, "pictureBoxOK_Click", null, EventArgs.Empty);
					Assert.True(options.Visible);
				}
				Ui.OnNextDialog(delegate(Form message) { nMessages++; message.Close(); });
				Ui.Call(options, "ProcessCmdKey", new Message(), Keys.Enter);
				Assert.True(options.Visible);
				Ui.Call(options, "pictureBoxCancel_Click", null, EventArgs.Empty);
			});
			Click(form, "menuItemOptions");
			Assert.Equal(3, nMessages);
			// After Cancel the limit is expected to stay at 32767.
			Assert.Equal(32767, form.MAX_ITEM_COUNT);
			form.Close();
		});
	}

	[Fact]
	public void AboutShowsNameAndVersion()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			string strTitle = null, strLabel = null;
			Ui.OnNextDialog(delegate(Form about)
			{
				strTitle = about.Text;
				strLabel = Ui.Get<Label>(about, "labelProduct").Text;
				Ui.Get<Button>(about, "buttonOK").PerformClick();
			});
			Click(form, "menuItemAbout");
			Assert.Equal("About Call Monitor", strTitle);
			// The label is expected to end with the assembly's informational version.
			Assert.Equal("Call Monitor\n" + typeof(About).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, strLabel);
			form.Close();
		});
	}

	[Fact]
	public void ToolsReportTheyCouldNotStart()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			int nMessages = 0;
			// Each tool item is expected to fail to start its program and report it in one message
			// box, which nMessages counts.
			Ui.OnNextDialog(delegate(Form message) { nMessages++; message.Close(); });
			Click(form, "menuItemTalkerListener");
			Ui.OnNextDialog(delegate(Form message) { nMessages++; message.Close(); });
			Click(form, "menuItemInstrumentManager");
			Assert.Equal(2, nMessages);
			form.Close();
		});
	}

	[Fact]
	public void ExitClosesTheWindow()
	{
		Ui.Run("", delegate
		{
			CallMonitorForm form = Open();
			Click(form, "menuItemExit");
			Assert.True(form.IsDisposed);
			// Takes up the quit message that Exit posts, as Application.Run would.
			Application.DoEvents();
			Assert.Equal("0", StartCallMonitor());
		});
	}
}
