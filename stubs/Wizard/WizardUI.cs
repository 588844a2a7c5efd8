// Stand-in for Wizard.UI, the wizard framework that the Troubleshooter's pages derive from
// (outside code that no registry serves): a sheet showing one page at a time, with Back, Next,
// Finish and Cancel.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Wizard.Controls;

namespace Wizard.UI
{
	[Flags]
	public enum WizardButtons
	{
		None	= 0,
		Back	= 1,
		Next	= 2,
		Finish	= 4,
		Cancel	= 8
	}

	public class WizardPageEventArgs : CancelEventArgs
	{
	}

	public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

	public class WizardPage : UserControl
	{
		public event CancelEventHandler SetActive;
		public event WizardPageEventHandler WizardNext;
		public event CancelEventHandler QueryCancel;

		/// <summary>
		/// Enables exactly the buttons named; a page not yet on a sheet has none.
		/// </summary>
		protected void SetWizardButtons(WizardButtons buttons)
		{
			WizardSheet sheet = ParentForm as WizardSheet;
			if(sheet != null)
				sheet.SetWizardButtons(buttons);
		}

		internal void OnSetActive(CancelEventArgs e)
		{
			if(SetActive != null) SetActive(this, e);
		}

		internal void OnWizardNext(WizardPageEventArgs e)
		{
			if(WizardNext != null) WizardNext(this, e);
		}

		internal void OnQueryCancel(CancelEventArgs e)
		{
			if(QueryCancel != null) QueryCancel(this, e);
		}
	}

	/// <summary>
	/// A page with the banner across its top; what it gathers for the report is kept in
	/// OutputInformation.
	/// </summary>
	public class InternalWizardPage : WizardPage
	{
		protected WizardBanner wizardBanner1;
		private string outputInformation = "";

		public InternalWizardPage()
		{
			wizardBanner1 = new WizardBanner();
			wizardBanner1.Dock = DockStyle.Top;
			Controls.Add(wizardBanner1);
		}

		public string OutputInformation
		{
			get { return outputInformation; }
			set { outputInformation = value; }
		}
	}

	/// <summary>
	/// A welcome or completion page, with the sidebar down its left.
	/// </summary>
	public class ExternalWizardPage : WizardPage
	{
		protected WizardSidebar wizardSidebar1;

		public ExternalWizardPage()
		{
			wizardSidebar1 = new WizardSidebar();
			wizardSidebar1.Dock = DockStyle.Left;
			Controls.Add(wizardSidebar1);
		}
	}

	public class WizardSheet : Form
	{
		private ArrayList pages = new ArrayList();
		private int current = -1;
		private Panel pagePanel = new Panel();
		public Button BackButton = new Button();
		public Button NextButton = new Button();
		public Button FinishButton = new Button();
		public new Button CancelButton = new Button();

		public WizardSheet()
		{
			ClientSize = new Size(497, 360);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			pagePanel.SetBounds(0, 0, 497, 313);
			Controls.Add(pagePanel);
			int x = 497 - 4 * 83;
			foreach(Button b in new Button[] { BackButton, NextButton, FinishButton, CancelButton })
			{
				b.SetBounds(x, 324, 75, 23);
				Controls.Add(b);
				x += 83;
			}
			BackButton.Click += delegate { ActivatePage(current - 1); };
			NextButton.Click += new EventHandler(NextClicked);
			FinishButton.Click += delegate { Close(); };
			CancelButton.Click += new EventHandler(CancelClicked);
		}

		public IList Pages
		{
			get { return pages; }
		}

		/// <summary>
		/// The page shown now.
		/// </summary>
		private WizardPage CurrentPage
		{
			get { return current < 0 ? null : (WizardPage)pages[current]; }
		}

		internal void SetWizardButtons(WizardButtons buttons)
		{
			BackButton.Enabled = (buttons & WizardButtons.Back) != 0;
			NextButton.Enabled = (buttons & WizardButtons.Next) != 0;
			FinishButton.Enabled = (buttons & WizardButtons.Finish) != 0;
			CancelButton.Enabled = (buttons & WizardButtons.Cancel) != 0;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if(pages.Count > 0)
				ActivatePage(0);
		}

		/// <summary>
		/// Puts the page on the sheet, then raises its SetActive.
		/// </summary>
		private void ActivatePage(int index)
		{
			if(index < 0 || index >= pages.Count)
				return;
			WizardPage page = (WizardPage)pages[index];
			pagePanel.Controls.Clear();
			page.Dock = DockStyle.Fill;
			pagePanel.Controls.Add(page);
			current = index;
			page.OnSetActive(new CancelEventArgs());
		}

		private void NextClicked(object sender, EventArgs e)
		{
			WizardPageEventArgs args = new WizardPageEventArgs();
			CurrentPage.OnWizardNext(args);
			if(!args.Cancel)
				ActivatePage(current + 1);
		}

		private void CancelClicked(object sender, EventArgs e)
		{
			CancelEventArgs args = new CancelEventArgs();
			CurrentPage.OnQueryCancel(args);
			if(!args.Cancel)
				Close();
		}
	}
}
