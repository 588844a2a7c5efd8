/*
 * Shows the wizard's first page. InitializeComponent lays out three labels with fixed default
 * text. The constructor then replaces that text and the sidebar image with values from the shared
 * GlobalData: two strings and the image come through its MyManager, and one message is read
 * directly. Each time the page is made active, it enables Next and Cancel but not Back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Security;
using System.Resources;

namespace Troubleshooter
{
	/// <summary>
	/// Welcome page for the Wizard page
	/// </summary>
	public class WelcomePage : Wizard.UI.ExternalWizardPage
	{
		private System.Windows.Forms.Label WelcomeMessageOne;
		private System.Windows.Forms.Label WelcomeMessageTwo;
		private System.Windows.Forms.Label WelcomeMessageThree;
		private GlobalData LocalWizardGlobalData;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public WelcomePage(ref GlobalData WizardGlobalData)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LocalWizardGlobalData=WizardGlobalData;
			// This must come after InitializeComponent, or the designer's placeholder text would
			// overwrite these values; wizardSidebar1 is declared by the base page.
			this.wizardSidebar1.SidebarGraphic=(Image)LocalWizardGlobalData.MyManager.GetObject("Sidebar Graphic");
			this.WelcomeMessageOne.Text=LocalWizardGlobalData.MyManager.GetString("Welcome Message");
			this.WelcomeMessageTwo.Text=LocalWizardGlobalData.ProductSpecificWelcomeMessage;
			this.WelcomeMessageThree.Text=LocalWizardGlobalData.MyManager.GetString("Click Next To Continue");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on explicit disposal, but the base class always
			// gets the call.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.WelcomeMessageOne = new System.Windows.Forms.Label();
			this.WelcomeMessageTwo = new System.Windows.Forms.Label();
			this.WelcomeMessageThree = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// wizardSidebar1
			// 
			this.wizardSidebar1.Name = "wizardSidebar1";
			// 
			// WelcomeMessageOne
			// 
			this.WelcomeMessageOne.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.WelcomeMessageOne.Location = new System.Drawing.Point(184, 8);
			this.WelcomeMessageOne.Name = "WelcomeMessageOne";
			this.WelcomeMessageOne.Size = new System.Drawing.Size(216, 80);
			this.WelcomeMessageOne.TabIndex = 1;
			this.WelcomeMessageOne.Text = "Welcome to the LANDETRO Troubleshooter Wizard";
			// 
			// WelcomeMessageTwo
			// 
			this.WelcomeMessageTwo.Location = new System.Drawing.Point(184, 96);
			this.WelcomeMessageTwo.Name = "WelcomeMessageTwo";
			this.WelcomeMessageTwo.Size = new System.Drawing.Size(288, 184);
			this.WelcomeMessageTwo.TabIndex = 2;
			this.WelcomeMessageTwo.Text = "This wizard will guide you step by step, to gather information on  your LANDETRO produ" +
				"ct.";
			// 
			// WelcomeMessageThree
			// 
			this.WelcomeMessageThree.Location = new System.Drawing.Point(184, 280);
			this.WelcomeMessageThree.Name = "WelcomeMessageThree";
			this.WelcomeMessageThree.Size = new System.Drawing.Size(288, 23);
			this.WelcomeMessageThree.TabIndex = 3;
			this.WelcomeMessageThree.Text = "To continue, click Next.";
			// 
			// WelcomePage
			// 
			this.Controls.Add(this.WelcomeMessageThree);
			this.Controls.Add(this.WelcomeMessageTwo);
			this.Controls.Add(this.WelcomeMessageOne);
			this.Name = "WelcomePage";
			this.Size = new System.Drawing.Size(496, 320);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomePage_SetActive);
			this.Controls.SetChildIndex(this.WelcomeMessageOne, 0);
			this.Controls.SetChildIndex(this.WelcomeMessageTwo, 0);
			this.Controls.SetChildIndex(this.WelcomeMessageThree, 0);
			this.Controls.SetChildIndex(this.wizardSidebar1, 0);
			this.ResumeLayout(false);

		}
		#endregion

		private void WelcomePage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.SetWizardButtons (Wizard.UI.WizardButtons.Next | Wizard.UI.WizardButtons.Cancel);
		}
	}
}
