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
			: this(() => main.Invoke(null, args.Length == 0 ? null : args))
		{
		}

		public WinFormsHarness(ThreadStart start)
		{
			closed.UnionWith(OpenForms());
			ui = new Thread(start);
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
		/// Waits for an open form with the given caption.
		/// </summary>
		public Form WaitFor(string text, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(DateTime.Now < end)
			{
				foreach(Form f in OpenForms())
				{
					if(f.Text == text && f.Visible && !closed.Contains(f)) return f;
					CloseMessageBox(f);
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("No " + text + " was shown");
		}

		/// <summary>
		/// Waits for the next message box, closes it and returns its text.
		/// </summary>
		public string WaitForMessage(int seconds = 20)
		{
			int seen = Messages.Count;
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(Messages.Count == seen)
			{
				Assert.True(DateTime.Now < end, "No message was shown");
				foreach(Form f in OpenForms()) CloseMessageBox(f);
				Thread.Sleep(100);
			}
			return Messages[seen];
		}

		/// <summary>
		/// Waits for Main to return, closing and recording the message boxes it shows.
		/// </summary>
		public void WaitForExit(int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(!ui.Join(100))
			{
				if(DateTime.Now >= end)
				{
					string open = "";
					foreach(Form f in OpenForms()) open += f.GetType().Name + " '" + f.Text + "' " + f.Visible + "; ";
					Assert.True(false, "Main did not return; open: " + open);
				}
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

		/// <summary>
		/// Runs the action on the form's thread without waiting, for one that opens a dialog.
		/// </summary>
		public static void Post(Control c, Action action)
		{
			c.BeginInvoke(new MethodInvoker(action));
		}

		/// <summary>
		/// A click on a checkbox as the user makes it: Click turns its state and is raised.
		/// </summary>
		public static void Click(CheckBox c)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// A click on a button, raised on its thread without waiting, for one that opens a dialog.
		/// </summary>
		public static void Press(Button b)
		{
			Post(b, () => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { EventArgs.Empty }));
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
