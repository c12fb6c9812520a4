using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyravia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyravia.Tests
{
	/// <summary>
	/// Runs Form1 as the program does, against the stand-in unit, and reaches its private parts.
	/// Message boxes shown meanwhile are closed and their texts kept in Boxes.
	/// </summary>
	public sealed class Ui : IDisposable
	{
		public static readonly string Unplug = Path.Combine(Path.GetTempPath(), "cyravia-test-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".unplug");
		public readonly Form1 Form;
		public readonly List<string> Boxes = new List<string>();
		private readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer();
		private readonly HashSet<Form> closing = new HashSet<Form>();

		/// <summary>When set, modal windows are handed to it instead of being closed with Cancel.</summary>
		public Action<Form> Answer;

		static Ui()
		{
			Environment.SetEnvironmentVariable("FTD2XX_STUB_UNPLUG", Unplug);
		}

		/// <summary>
		/// A fresh unit (stopped, no settings) unless keepUnit, then the window shown.
		/// </summary>
		public Ui(bool keepUnit = false)
		{
			if (!keepUnit)
				NewUnit();
			File.Delete(Unplug);
			boxCloser.Interval = 50;
			boxCloser.Tick += delegate { CloseBoxes(); };
			boxCloser.Start();
			Form = new Form1();
			Form.Show();
			Pump(() => Get<Pod>("pod_").isWorkerAlive() || Get<bool>("podIdOk"), 5000);
		}

		public static void NewUnit()
		{
			string state = Path.Combine(Path.GetTempPath(), "cyravia-test-" + Guid.NewGuid().ToString("N") + ".state");
			Environment.SetEnvironmentVariable("FTD2XX_STUB_STATE", state);
		}

		private void CloseBoxes()
		{
			foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
			{
				if (f != Form && f.Modal && Answer != null)
					Answer(f);
				else if (f != Form && f.Modal && closing.Add(f))
				{
					Boxes.Add(f.Text + ": " + AllText(f));
					Form box = f;
					MethodInvoker close = delegate { box.DialogResult = DialogResult.Cancel; box.Close(); };
					// A box of another thread (the remote listener's) is closed on that thread.
					if (box.InvokeRequired)
						box.BeginInvoke(close);
					else
						close();
				}
			}
		}

		private static string AllText(Control c)
		{
			string s = "";
			foreach (Control child in c.Controls)
				s += child.Text + " " + AllText(child);
			return s;
		}

		/// <summary>Processes window messages until the condition holds or the time is up.</summary>
		public static bool Pump(Func<bool> until, int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (true)
			{
				Application.DoEvents();
				if (until())
					return true;
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(20);
			}
		}

		public T Get<T>(string name)
		{
			return (T)Field(Form.GetType(), name).GetValue(Form);
		}

		public void Set(string name, object value)
		{
			Field(Form.GetType(), name).SetValue(Form, value);
		}

		public object Call(string name, params object[] args)
		{
			foreach (MethodInfo m in typeof(Form1).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (m.Name == name && m.GetParameters().Length == args.Length)
					return m.Invoke(Form, args);
			}
			throw new MissingMethodException(name);
		}

		public void Click(string menuOrButton)
		{
			object c = Get<object>(menuOrButton);
			if (c is MenuItem)
				((MenuItem)c).PerformClick();
			else
				((Button)c).PerformClick();
			Application.DoEvents();
		}

		public ApplicationState State
		{
			get { return Get<ApplicationState>("state_"); }
		}

		private static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f;
			}
			throw new MissingFieldException(name);
		}

		public void Dispose()
		{
			Form.Close();
			Application.DoEvents();
			boxCloser.Stop();
			boxCloser.Dispose();
			Form.Dispose();
			File.Delete(Unplug);
		}
	}

	internal static class FormCollectionExtensions
	{
		public static IEnumerable<Form> Cast(this FormCollection forms)
		{
			foreach (Form f in forms)
				yield return f;
		}
	}
}
