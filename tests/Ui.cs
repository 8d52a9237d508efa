using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the current user's registry and TekISWDMgr's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test as Main runs the window: on a thread of its own, with the given standard input.
/// All tests share that one thread, since Mono posts every window's callbacks to the thread
/// that first made a window.
/// </summary>
static class Ui
{
	static BlockingCollection<Action> s_Work = new BlockingCollection<Action>();
	static Exception s_DialogError;

	static Ui()
	{
		Thread thread = new Thread(delegate() { foreach(Action work in s_Work.GetConsumingEnumerable()) work(); });
		thread.SetApartmentState(ApartmentState.STA);
		thread.IsBackground = true;
		thread.Start();
	}

	public static void Run(string strStdin, Action body)
	{
		Exception error = null;
		ManualResetEvent done = new ManualResetEvent(false);
		Console.SetIn(new StringReader(strStdin));
		s_Work.Add(delegate() { try { body(); } catch(Exception e) { error = e; } done.Set(); });
		Assert.True(done.WaitOne(60000), "timed out");
		error = error ?? s_DialogError;
		s_DialogError = null;
		if(error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}

	/// <summary>
	/// Handles window messages until done is true or two seconds have passed.
	/// </summary>
	public static void Pump(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(2);
		while(!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// Runs answer on the next window opened after this call, from inside its modal loop.
	/// </summary>
	public static void OnNextDialog(Action<Form> answer)
	{
		int nOpen = Application.OpenForms.Count;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			if(Application.OpenForms.Count > nOpen)
			{
				timer.Stop();
				Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
				try
				{
					answer(dialog);
				}
				catch(Exception e)
				{
					s_DialogError = e;
					dialog.Close();
				}
			}
		};
		timer.Start();
	}

	public static T Get<T>(object obj, string strField)
	{
		return (T)obj.GetType().GetField(strField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
	}

	public static object Call(object obj, string strMethod, params object[] args)
	{
		return obj.GetType().GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, args);
	}
}
