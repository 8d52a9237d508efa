// Stand-in for the VISA resource manager's COM type library (VisaRM), which this machine lacks.
// It plays the VISA library reporting calls: each line read from standard input is one VISA call
// as the library reports it, duration then call text (e.g. 0.0012 viWrite(0x2, "*IDN?")), and is
// raised unchanged through ExecuteCommandProc on the thread that created it, while the current
// user's StartCallMonitor preference is "1".
using System;
using System.Threading;

namespace VisaRM
{
	public delegate void _IVisaRMCallbacksEvents_ExecuteCommandProcEventHandler(string CommandString);

	public interface VisaRMCallbacks
	{
		event _IVisaRMCallbacksEvents_ExecuteCommandProcEventHandler ExecuteCommandProc;
	}

	public class VisaRMClass : VisaRMCallbacks
	{
		public event _IVisaRMCallbacksEvents_ExecuteCommandProcEventHandler ExecuteCommandProc;

		private SynchronizationContext m_Context;

		public VisaRMClass()
		{
			m_Context = SynchronizationContext.Current;
			Thread readThread = new Thread(new ThreadStart(ReadCalls));
			readThread.IsBackground = true;
			readThread.Start();
		}

		private void ReadCalls()
		{
			string strLine;
			while((strLine = Console.In.ReadLine()) != null)
				m_Context.Post(new SendOrPostCallback(ReportCall), strLine);
		}

		private void ReportCall(object objLine)
		{
			Microsoft.Win32.RegistryKey RegTekVISASubKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Zalrotor\\TekVisa\\Preferences");
			bool bCapture = RegTekVISASubKey != null && "1".Equals(RegTekVISASubKey.GetValue("StartCallMonitor"));
			if(RegTekVISASubKey != null)
				RegTekVISASubKey.Close();
			_IVisaRMCallbacksEvents_ExecuteCommandProcEventHandler handler = ExecuteCommandProc;
			if(bCapture && handler != null)
				handler((string)objLine);
		}
	}
}
