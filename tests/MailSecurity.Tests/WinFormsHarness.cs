using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// Runs a program's Main on a UI thread of its own while the test looks at its windows and
	/// works them through Invoke; message boxes are recorded and closed.
	/// </summary>
	public class WinFormsHarness
	{
		Thread ui;
		public List<string> Messages = new List<string>();
		HashSet<Form> closed = new HashSet<Form>();

		public WinFormsHarness(MethodInfo main, params object[] args)
		{
			closed.UnionWith(OpenForms());
			ui = new Thread(() => main.Invoke(null, args.Length == 0 ? null : args));
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
		}

		/// <summary>
		/// Waits for an open form of type T, closing and recording message boxes on the way.
		/// </summary>
		public T WaitFor<T>(int seconds = 20) where T : Form
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(DateTime.Now < end)
			{
				foreach(Form f in OpenForms())
				{
					if(f is T && f.Visible && !closed.Contains(f)) return (T)f;
					CloseMessageBox(f);
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("No " + typeof(T).Name + " was shown");
		}

		/// <summary>
		/// Waits for Main to return, closing and recording the message boxes it shows.
		/// </summary>
		public void WaitForExit(int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(!ui.Join(100))
			{
				Assert.True(DateTime.Now < end, "Main did not return");
				foreach(Form f in OpenForms()) CloseMessageBox(f);
			}
		}

		/// <summary>
		/// Runs the action on the form's thread and waits for it.
		/// </summary>
		public static void On(Control c, Action action)
		{
			c.Invoke(new MethodInvoker(action));
		}

		public static T Find<T>(Control c, string name) where T : Control
		{
			Control[] found = c.Controls.Find(name, true);
			return found.Length == 0 ? null : (T)found[0];
		}

		/// <summary>
		/// Waits for the form to show the named control, and returns the control.
		/// </summary>
		public static Control WaitShown(Form form, string name, int seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			Control found = null;
			while(found == null && DateTime.Now < end)
			{
				Thread.Sleep(100);
				On(form, () => found = Find<Control>(form, name));
			}
			Assert.True(found != null, name + " was not shown");
			return found;
		}

		static Form[] OpenForms()
		{
			try
			{
				Form[] forms = new Form[Application.OpenForms.Count];
				((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
				return forms;
			}
			catch(Exception)
			{
				return new Form[0];
			}
		}

		void CloseMessageBox(Form f)
		{
			if(f.GetType().Name != "MessageBoxForm" || !f.Visible || !closed.Add(f)) return;
			Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
			f.BeginInvoke(new MethodInvoker(f.Close));
		}
	}
}
