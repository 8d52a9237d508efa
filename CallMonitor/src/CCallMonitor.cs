/*
 * Shows call records in a list view, one row per call, with three columns: date/time, duration and
 * command data. AppendList adds a colored row and scrolls it into view. The copy methods turn all
 * rows, the selected rows or just the command column into text with one line per row. Initialize
 * must be called before clicking a column header sorts the rows by that column's text.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace CallMonitor
{
	internal class CCallMonitor : ListView
	{
		/// <summary>
		/// These are indexes into each item's SubItems, where index 0 is the item's own text.
		/// COLUMN_COUNT bounds the copy loops.
		/// </summary>
		private const int DATE_TIME   = 0;
		private const int DURATION    = 1;
		private const int COMMAND_DATA = 2;
		private const int COLUMN_COUNT = 3;
		 
		private string m_strDateTime;
		private string m_strDuration;
		private string m_strCommandData;
		 
		internal CCallMonitor() {}

		internal void SetDateTime(string strDateTime)
		{
			m_strDateTime = strDateTime;
		}

		internal void SetDuration(string strDuration)
		{
			m_strDuration = strDuration;
		}

		internal void SetCommandData(string strCommandData)
		{
			m_strCommandData = strCommandData;
		}

		internal bool AppendList(string strDateTime, string strDuration, string strCommand, Color DisplayColor)
		{

			// The constructor text becomes SubItems[0], so the two Adds below land at DURATION and
			// COMMAND_DATA.
			ListViewItem item = new ListViewItem(strDateTime);
			item.ForeColor = DisplayColor;
			// With this set, every cell in the row takes the item's ForeColor.
			item.UseItemStyleForSubItems = true;
			
			item.SubItems.Add(strDuration);
			item.SubItems.Add(strCommand);
			
			Items.Add(item);

			// Scrolls the newest row into view, and Refresh repaints it at once.
			Items[Items.Count-1].EnsureVisible();
			this.Refresh();

			return true;
		}
		
		
		internal void CopyAll2Clipboard()
		{
			string strCallMonitorData = "";
			if(CopyAll(out strCallMonitorData))
			{
			}
		}

		/// <summary>
		/// Each cell is followed by " \t " and each row by "\r\n", so a row A, B, C gives "A \t B
		/// \t C \t \r\n". It returns false with an empty string when there are no rows.
		/// </summary>
		internal bool CopyAll(out string strCallMonitorData)
		{
			strCallMonitorData = "";
			int nCount = Items.Count;

			if(nCount == 0)
				return false;

			for(int nIndex = 0 ; nIndex < nCount ; nIndex++)
			{
				for(int nCol = 0 ; nCol < COLUMN_COUNT ; nCol++)
				{
					strCallMonitorData += Items[nIndex].SubItems[nCol].Text + " \t ";					
				}
				strCallMonitorData += "\r\n";
			}
			return true;
		}
		
		/// <summary>
		/// Every row adds "\r\n", so the result is false only when the list has no rows, even if
		/// the command texts are empty.
		/// </summary>
		internal bool CopyCommandData(out string strCommandData)
		{
			strCommandData = "";
			int nCount = Items.Count;
			
			for(int nIndex = 0 ; nIndex < nCount ; nIndex++)
			{
				strCommandData += Items[nIndex].SubItems[COMMAND_DATA].Text;
				strCommandData += "\r\n";
			}
			if(strCommandData.Equals(""))
				return false;
			return true;
		}

		internal bool CopyCommandData2Clipboard()
		{
			string strCommandData = "";
			int nCount = Items.Count;
			
			for(int nIndex = 0 ; nIndex < nCount ; nIndex++)
			{
				strCommandData += Items[nIndex].SubItems[COMMAND_DATA].Text;
				strCommandData += "\r\n";
			}
			
			if(strCommandData.Equals(""))
				return false;
			return true;
		}
		internal void CopySelected2Clipboard()
		{
			string strCallMonitorData = "";
			if(CopySelected(out strCallMonitorData))
			{
			}
		}

		/// <summary>
		/// Rows come in SelectedIndices order and are formatted as in CopyAll.
		/// </summary>
		internal bool CopySelected(out string strCallMonitorData)
		{
			strCallMonitorData = "";
			int nCount = SelectedIndices.Count;
			if(nCount == 0)
				return false;
			for(int nIndex = 0 ; nIndex < nCount ; nIndex++)
			{
				int nItemIndex = SelectedIndices[nIndex];
				for(int nCol = 0 ; nCol < COLUMN_COUNT ; nCol++)
				{
					strCallMonitorData += Items[nItemIndex].SubItems[nCol].Text + " \t ";					
				}
				strCallMonitorData += "\r\n";
			}
			return true;
		}

		internal void ResizeList()
		{
			// Leaves 20 pixels to the right and 100 below within the parent, so Parent must be
			// set.
			this.Width	  = this.Parent.Width - this.Left - 20;
			this.Height   = this.Parent.Height - this.Top - 100;
		}

		private class ListViewItemComparer : IComparer 
		{
			private int m_nColumn = 0;
			public ListViewItemComparer() 
			{
				m_nColumn = 0;
			}

			public ListViewItemComparer(int nColumn) 
			{
				m_nColumn = nColumn;
			}
			public int Compare(object x, object y) 
			{
				string strValue_x = ((ListViewItem)x).SubItems[m_nColumn].Text;
				string strValue_y = ((ListViewItem)y).SubItems[m_nColumn].Text;
				// String.Compare orders by culture-aware text, so a number column puts "10" before
				// "9".
				return String.Compare(strValue_x, strValue_y);
			}
		}


		internal void Initialize()
		{
			this.ColumnClick  += new System.Windows.Forms.ColumnClickEventHandler(this.listViewCallMonitor_ColumnClick);
			this.Resize += new System.EventHandler(this.listViewCallMonitor_Resize);
		}

		private void listViewCallMonitor_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			
			// Each click installs a new comparer for the clicked column, so the sort is always
			// ascending.
			this.ListViewItemSorter = new ListViewItemComparer(e.Column);
			this.Sort();
		}

		private void listViewCallMonitor_Resize(object sender, EventArgs e)
		{
		}

		private void SizeLastColumn(ListView lv)
		{
			// A width of -2 makes WinForms size the last column to fill the remaining width.
			lv.Columns[lv.Columns.Count - 1].Width = -2;
		}
	}
}
