using System;
using System.Drawing;
using System.Resources;
using System.ComponentModel;
using System.Windows.Forms;
using Troubleshooter;
using Wizard.UI;

namespace ProductSpecific
{
	/// <summary>
	/// Product Specific Page for '<c>User Information</c>' Section.
	/// </summary>
	
	// [The Page is derived from <c>Wizard.UI.InternalWizardPage</c> <see cref="Wizard.UI.InternalWizardPage"/>]///
	public class PageOne : Wizard.UI.InternalWizardPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblCompany;
		private System.Windows.Forms.TextBox txtCompany;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.Label lblCountry;
		private System.Windows.Forms.TextBox txtCountry;
		private System.Windows.Forms.Label lblTelephone;
		private System.Windows.Forms.TextBox txtTelephone;
		private System.Windows.Forms.Label lblFax;
		private System.Windows.Forms.TextBox txtFax;
		private System.Windows.Forms.Label lblEmailAddress;
		private System.Windows.Forms.TextBox txtEmailAddress;
		private System.Windows.Forms.Label lblDateOfPurchase;
		private System.Windows.Forms.Label lblPlaceOfPurchase;
		private System.Windows.Forms.TextBox txtPlaceOfPurchase;
		private System.Windows.Forms.DateTimePicker dtpDateOfPurchase;
		
		///<summary>
		/// Storage for the Session Data<see cref="Troubleshooter.GlobalData"/>
		///</summary>
		private Troubleshooter.GlobalData LocalWizardGlobalData;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		
		///<summary>
		/// Storage for the resource manager of the questions resources
		///<seealso cref="Troubleshooter.GlobalData.MyManager"/>///
		///</summary>
		private ResourceManager LocalQuestionsMngr;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		///  This is the constructor for PageOne - the Product Specific Page.
		///  'WizardGlobalData' contains the Session Data.
		///  'QuestionsMngrParam' contains the resource manager for the questions resources
		/// </summary>
		/// <param name="WizardGlobalData">Wizard Global Data ('<see cref="Troubleshooter.GlobalData"/>') containing Session Information, for a 'Session User'.</param>
		/// <param name="QuestionsMngrParam">Resource manager for the questions resources</param>
        public PageOne(ref GlobalData WizardGlobalData, ref ResourceManager QuestionsMngrParam)
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			
			//
			// For initiating the 'LocalWizardGlobalData' - Local Session Data Handle
			//
			LocalWizardGlobalData = WizardGlobalData;
			
			//
			// For initiating the local questions resource manager.
			//
			LocalQuestionsMngr = QuestionsMngrParam;
			
			//
			// For initializing the 'OutputInformation'
			//
			OutputInformation = "";
			
			//
			// For Initializing the Wizard Title for 'Product Specific Page-One'
			// (taking from the questions resources)
			// 
			
			wizardBanner1.LogoGraphic = (System.Drawing.Image)LocalWizardGlobalData.MyManager.GetObject("Logo Graphic");


			// Captions are read from the questions resources at run time, replacing the designer
			// texts set in InitializeComponent, so a missing resource key leaves that caption as
			// returned by the resource manager rather than the designer text.
			wizardBanner1.Title = LocalQuestionsMngr.GetString("Contact Details Title");
			
			//
			// For Initializing the Wizard Sub-Title for 'Product Specific Page-One'
			// (taking from the questions resources)
			// 
			wizardBanner1.Subtitle = LocalQuestionsMngr.GetString("Contact Details Subtitle");

			//
			// For Initializing the Label Titles
			// (taking from the questions resources)
			// 
			lblName.Text = LocalQuestionsMngr.GetString("Name");
			lblCompany.Text = LocalQuestionsMngr.GetString("Company");
			lblAddress.Text = LocalQuestionsMngr.GetString("Address");
			lblCountry.Text = LocalQuestionsMngr.GetString("Country");
			lblTelephone.Text = LocalQuestionsMngr.GetString("Telephone");
			lblFax.Text = LocalQuestionsMngr.GetString("Fax");
			lblEmailAddress.Text = LocalQuestionsMngr.GetString("Email Address");
			lblDateOfPurchase.Text = LocalQuestionsMngr.GetString("Date of Purchase");
			lblPlaceOfPurchase.Text = LocalQuestionsMngr.GetString("Place of Purchase");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released when disposing is true; the base class call
			// must still run in both cases so the wizard page can release its own resources.
			if( disposing )
			{
				if (components != null) 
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
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblCompany = new System.Windows.Forms.Label();
            this.txtCompany = new System.Windows.Forms.TextBox();
            this.lblAddress = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.lblCountry = new System.Windows.Forms.Label();
            this.txtCountry = new System.Windows.Forms.TextBox();
            this.lblTelephone = new System.Windows.Forms.Label();
            this.txtTelephone = new System.Windows.Forms.TextBox();
            this.lblFax = new System.Windows.Forms.Label();
            this.txtFax = new System.Windows.Forms.TextBox();
            this.lblEmailAddress = new System.Windows.Forms.Label();
            this.txtEmailAddress = new System.Windows.Forms.TextBox();
            this.lblDateOfPurchase = new System.Windows.Forms.Label();
            this.lblPlaceOfPurchase = new System.Windows.Forms.Label();
            this.txtPlaceOfPurchase = new System.Windows.Forms.TextBox();
            this.dtpDateOfPurchase = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Name = "wizardBanner1";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(24, 80);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(208, 20);
            this.txtName.TabIndex = 3;
            this.txtName.Text = "";
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // lblName
            // 
            this.lblName.BackColor = System.Drawing.SystemColors.Control;
            this.lblName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblName.Location = new System.Drawing.Point(24, 64);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(152, 16);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "N&ame";
            // 
            // lblCompany
            // 
            this.lblCompany.BackColor = System.Drawing.SystemColors.Control;
            this.lblCompany.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblCompany.Location = new System.Drawing.Point(264, 64);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(152, 16);
            this.lblCompany.TabIndex = 4;
            this.lblCompany.Text = "C&ompany";
            // 
            // txtCompany
            // 
            this.txtCompany.Location = new System.Drawing.Point(264, 80);
            this.txtCompany.Name = "txtCompany";
            this.txtCompany.Size = new System.Drawing.Size(208, 20);
            this.txtCompany.TabIndex = 5;
            this.txtCompany.Text = "";
            this.txtCompany.TextChanged += new System.EventHandler(this.txtCompany_TextChanged);
            // 
            // lblAddress
            // 
            this.lblAddress.BackColor = System.Drawing.SystemColors.Control;
            this.lblAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblAddress.Location = new System.Drawing.Point(24, 104);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(152, 16);
            this.lblAddress.TabIndex = 6;
            this.lblAddress.Text = "A&ddress";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(24, 120);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(448, 20);
            this.txtAddress.TabIndex = 7;
            this.txtAddress.Text = "";
            // 
            // lblCountry
            // 
            this.lblCountry.BackColor = System.Drawing.SystemColors.Control;
            this.lblCountry.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblCountry.Location = new System.Drawing.Point(24, 144);
            this.lblCountry.Name = "lblCountry";
            this.lblCountry.Size = new System.Drawing.Size(152, 16);
            this.lblCountry.TabIndex = 8;
            this.lblCountry.Text = "Count&ry";
            // 
            // txtCountry
            // 
            this.txtCountry.Location = new System.Drawing.Point(24, 160);
            this.txtCountry.Name = "txtCountry";
            this.txtCountry.Size = new System.Drawing.Size(208, 20);
            this.txtCountry.TabIndex = 9;
            this.txtCountry.Text = "";
            // 
            // lblTelephone
            // 
            this.lblTelephone.BackColor = System.Drawing.SystemColors.Control;
            this.lblTelephone.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblTelephone.Location = new System.Drawing.Point(24, 184);
            this.lblTelephone.Name = "lblTelephone";
            this.lblTelephone.Size = new System.Drawing.Size(152, 16);
            this.lblTelephone.TabIndex = 10;
            this.lblTelephone.Text = "&Telephone";
            // 
            // txtTelephone
            // 
            this.txtTelephone.Location = new System.Drawing.Point(24, 200);
            this.txtTelephone.Name = "txtTelephone";
            this.txtTelephone.Size = new System.Drawing.Size(208, 20);
            this.txtTelephone.TabIndex = 11;
            this.txtTelephone.Text = "";
            // 
            // lblFax
            // 
            this.lblFax.BackColor = System.Drawing.SystemColors.Control;
            this.lblFax.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblFax.Location = new System.Drawing.Point(264, 184);
            this.lblFax.Name = "lblFax";
            this.lblFax.Size = new System.Drawing.Size(152, 16);
            this.lblFax.TabIndex = 12;
            this.lblFax.Text = "&Fax";
            // 
            // txtFax
            // 
            this.txtFax.Location = new System.Drawing.Point(264, 200);
            this.txtFax.Name = "txtFax";
            this.txtFax.Size = new System.Drawing.Size(208, 20);
            this.txtFax.TabIndex = 13;
            this.txtFax.Text = "";
            // 
            // lblEmailAddress
            // 
            this.lblEmailAddress.BackColor = System.Drawing.SystemColors.Control;
            this.lblEmailAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblEmailAddress.Location = new System.Drawing.Point(24, 224);
            this.lblEmailAddress.Name = "lblEmailAddress";
            this.lblEmailAddress.Size = new System.Drawing.Size(152, 16);
            this.lblEmailAddress.TabIndex = 14;
            this.lblEmailAddress.Text = "&Email Address";
            // 
            // txtEmailAddress
            // 
            this.txtEmailAddress.Location = new System.Drawing.Point(24, 240);
            this.txtEmailAddress.Name = "txtEmailAddress";
            this.txtEmailAddress.Size = new System.Drawing.Size(448, 20);
            this.txtEmailAddress.TabIndex = 15;
            this.txtEmailAddress.Text = "";
            // 
            // lblDateOfPurchase
            // 
            this.lblDateOfPurchase.BackColor = System.Drawing.SystemColors.Control;
            this.lblDateOfPurchase.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblDateOfPurchase.Location = new System.Drawing.Point(24, 264);
            this.lblDateOfPurchase.Name = "lblDateOfPurchase";
            this.lblDateOfPurchase.Size = new System.Drawing.Size(152, 16);
            this.lblDateOfPurchase.TabIndex = 16;
            this.lblDateOfPurchase.Text = "Date of Purc&hase";
            // 
            // lblPlaceOfPurchase
            // 
            this.lblPlaceOfPurchase.BackColor = System.Drawing.SystemColors.Control;
            this.lblPlaceOfPurchase.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblPlaceOfPurchase.Location = new System.Drawing.Point(264, 264);
            this.lblPlaceOfPurchase.Name = "lblPlaceOfPurchase";
            this.lblPlaceOfPurchase.Size = new System.Drawing.Size(152, 16);
            this.lblPlaceOfPurchase.TabIndex = 18;
            this.lblPlaceOfPurchase.Text = "P&lace of Purchase";
            // 
            // txtPlaceOfPurchase
            // 
            this.txtPlaceOfPurchase.Location = new System.Drawing.Point(264, 280);
            this.txtPlaceOfPurchase.Name = "txtPlaceOfPurchase";
            this.txtPlaceOfPurchase.Size = new System.Drawing.Size(208, 20);
            this.txtPlaceOfPurchase.TabIndex = 19;
            this.txtPlaceOfPurchase.Text = "";
            // 
            // dtpDateOfPurchase
            // 
            this.dtpDateOfPurchase.Location = new System.Drawing.Point(24, 280);
            this.dtpDateOfPurchase.Name = "dtpDateOfPurchase";
            this.dtpDateOfPurchase.Size = new System.Drawing.Size(208, 20);
            this.dtpDateOfPurchase.TabIndex = 17;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Control;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(232, 88);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(8, 8);
            this.label1.TabIndex = 20;
            this.label1.Text = "*";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.SystemColors.Control;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.Location = new System.Drawing.Point(472, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(8, 8);
            this.label2.TabIndex = 21;
            this.label2.Text = "*";
            // 
            // PageOne
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dtpDateOfPurchase);
            this.Controls.Add(this.lblPlaceOfPurchase);
            this.Controls.Add(this.txtPlaceOfPurchase);
            this.Controls.Add(this.lblDateOfPurchase);
            this.Controls.Add(this.lblEmailAddress);
            this.Controls.Add(this.txtEmailAddress);
            this.Controls.Add(this.lblFax);
            this.Controls.Add(this.txtFax);
            this.Controls.Add(this.lblTelephone);
            this.Controls.Add(this.txtTelephone);
            this.Controls.Add(this.lblCountry);
            this.Controls.Add(this.txtCountry);
            this.Controls.Add(this.lblAddress);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.lblCompany);
            this.Controls.Add(this.txtCompany);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Name = "PageOne";
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.PageOne_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.PageOne_SetActive);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.Controls.SetChildIndex(this.txtName, 0);
            this.Controls.SetChildIndex(this.lblName, 0);
            this.Controls.SetChildIndex(this.txtCompany, 0);
            this.Controls.SetChildIndex(this.lblCompany, 0);
            this.Controls.SetChildIndex(this.txtAddress, 0);
            this.Controls.SetChildIndex(this.lblAddress, 0);
            this.Controls.SetChildIndex(this.txtCountry, 0);
            this.Controls.SetChildIndex(this.lblCountry, 0);
            this.Controls.SetChildIndex(this.txtTelephone, 0);
            this.Controls.SetChildIndex(this.lblTelephone, 0);
            this.Controls.SetChildIndex(this.txtFax, 0);
            this.Controls.SetChildIndex(this.lblFax, 0);
            this.Controls.SetChildIndex(this.txtEmailAddress, 0);
            this.Controls.SetChildIndex(this.lblEmailAddress, 0);
            this.Controls.SetChildIndex(this.lblDateOfPurchase, 0);
            this.Controls.SetChildIndex(this.txtPlaceOfPurchase, 0);
            this.Controls.SetChildIndex(this.lblPlaceOfPurchase, 0);
            this.Controls.SetChildIndex(this.dtpDateOfPurchase, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		///  [method: '<c>PageOne_SetActive</c>' is called before this page is getting displayed]
		///  Internally calls <see cref="RequiredFieldsFilled"/>
		/// </summary>
		private void PageOne_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The button state is not kept between visits, so it is recomputed each time the page
			// is shown; without this the page would keep whatever buttons the previous page set,
			// which could allow Next with empty required fields.
			RequiredFieldsFilled();
		}

		/// <summary>
		///  [method: '<c>PageOne_WizardNext</c>' is called when [Next] button is pressed]
		///  If the required fields are not filled then this method will cancel the [Next] button press
		///  Internally calls <see cref="FillTheOutputString"/>
		/// </summary>
		private void PageOne_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			// Next is refused here as well as disabled by RequiredFieldsFilled, so an empty Name
			// or Company can never reach FillTheOutputString by any route that raises WizardNext.
			// Only an empty string counts as missing; a value of spaces passes both checks.
			if( (txtName.Text.Length == 0) || (txtCompany.Text.Length == 0))
			{
				e.Cancel = true;
				return;
			}
				
			// OutputInformation is rebuilt only when Next succeeds, so going back, editing and
			// pressing Next again replaces the section rather than appending to it. Text typed
			// after the last successful Next is never written out.
			FillTheOutputString();
		}

		/// <summary>
		///  [method: '<c>txtName_TextChanged</c>' is called when 'Name' text box value changes]
		///  Internally calls <see cref="RequiredFieldsFilled"/>
		/// </summary>
		private void txtName_TextChanged(object sender, System.EventArgs e)
		{
			// TextChanged fires on every keystroke, so the Next button tracks the field as the
			// user types rather than only on page entry.
			RequiredFieldsFilled();
		}

		/// <summary>
		///  [method: '<c>txtCompany_TextChanged</c>' is called when 'Company Name' text box value changes]
		///  Internally calls <see cref="RequiredFieldsFilled"/>
		/// </summary>
		private void txtCompany_TextChanged(object sender, System.EventArgs e)
		{
			RequiredFieldsFilled();
		}

		/// <summary>
		///  This method is called from the methods 
		/// <list type="Bullet">
		///	<item><description><c>PageOne_SetActive</c><see cref="PageOne_SetActive"/></description>
		///	</item>
		///	<item><description><c>txtName_TextChanged</c><see cref="txtName_TextChanged"/></description>
		///	</item>
		///	<item><description><c>txtCompany_TextChanged</c><see cref="txtCompany_TextChanged"/></description>
		///	</item>
		///	</list>
		///	[method: '<c>RequiredFieldsFilled</c>' makes button navigator to go either <c>[Next]</c> or <c>[Cancel]</c> or <c>[Back]</c> buttons]
		/// </summary>
		private void RequiredFieldsFilled()
		{
			// The condition must match the one in PageOne_WizardNext; if the two differ the Next
			// button and the check behind it disagree. Only Name and Company are required, which
			// matches the two red asterisk labels beside them.
			if((txtName.Text.Length == 0) || (txtCompany.Text.Length == 0))
			{
				// Next is left out of the flags so it is disabled while either required field is
				// empty; Back and Cancel always stay available.
				SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel);
			}
			else
			{
				SetWizardButtons(WizardButtons.Next | WizardButtons.Back | WizardButtons.Cancel);
			}
		}

		/// <summary>
		/// This method will give the collected user information in 'the  '<c>Output Information</c>
		/// </summary>		
		private void FillTheOutputString()
		{
			//
			// Initialize the 'OutputInformation' 
			//
			OutputInformation = "";
			
			//
			// Writing the section header
			//
			OutputInformation += "\r\n";
			// Each value line pads its key to 24 characters with {0,-24}, for example "[Name
			// ] :: Smith", so the "::" separators line up in the report. A key longer than 24
			// characters is not cut, and that line then falls out of alignment.
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "Contact Details\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "\r\n";
			
			//
			// Collect the Name
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Name", txtName.Text);

			//
			// Collect the Company Name
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Company", txtCompany.Text);

			//
			// Collect the Address
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Address", txtAddress.Text);

			//
			// Collect the Country
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Country", txtCountry.Text);

			//
			// Collect the Telephone
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Telephone", txtTelephone.Text);

			//
			// Collect the Fax
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Fax", txtFax.Text);

			//
			// Collect the Email Address
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Email Address", txtEmailAddress.Text);

			//
			// Collect the Date of Purchase
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n", "Date of Purchase", dtpDateOfPurchase.Text);

			//
			// Collect the Place of Purchase
			//
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n" ,"Place of Purchase", txtPlaceOfPurchase.Text);

			// The trailing blank line separates this section from whatever the report puts after
			// it.
			OutputInformation += "\r\n";
		}
	}
    
	
	/// <summary>
	/// Product Specific Page for '<c>Problem Description</c>' Section.
	/// </summary>
	// [The Page is derived from <c>Wizard.UI.InternalWizardPage</c> <see cref="Wizard.UI.InternalWizardPage"/>]///
	public class PageTwo : Wizard.UI.InternalWizardPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblProblemDescription;
		private System.Windows.Forms.TextBox txtProblemDescription;
		
		private System.Windows.Forms.Label lblStepsToReproduce;
		private System.Windows.Forms.TextBox txtStepsToReproduce;
		
		///<summary>
		/// Storage for the Session Data<see cref="Troubleshooter.GlobalData"/>
		///</summary>
		private Troubleshooter.GlobalData LocalWizardGlobalData;

		private System.Windows.Forms.Label label1;
		
		///<summary>
		/// Storage for the resource manager of the questions resources
		///<seealso cref="Troubleshooter.GlobalData.MyManager"/>///
		///</summary>
		private ResourceManager LocalQuestionsMngr;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		///  This is the constructor for PageTwo - the Product Specific Page.
		///  'WizardGlobalData' contains the Session Data.
		///  'QuestionsMngrParam' contains the resource manager for the questions resources
		/// </summary>
		/// <param name="WizardGlobalData">Wizard Global Data ('<see cref="Troubleshooter.GlobalData"/>') containing Session Information, for a 'Session User'.</param>
		/// <param name="QuestionsMngrParam">Resource manager for the questions resources</param>
        public PageTwo(ref GlobalData WizardGlobalData, ref ResourceManager QuestionsMngrParam)
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			
			//
			// For initiating the 'LocalWizardGlobalData' - Local Session Data Handle
			//
			LocalWizardGlobalData = WizardGlobalData;
			
			//
			// For initiating the local questions resource manager.
			//
			LocalQuestionsMngr = QuestionsMngrParam;
			
			//
			// For initializing the 'OutputInformation'
			//
			OutputInformation = "";
			
			//
			// For Initializing the Wizard Title for 'PageTwo'
			// (taking from the questions resources)
			// 
			
			wizardBanner1.LogoGraphic = (System.Drawing.Image)LocalWizardGlobalData.MyManager.GetObject("Logo Graphic");

			// The logo comes from the session resource manager and the titles from the questions
			// resource manager, so both must be supplied before construction; the constructor
			// reads them at once.
			wizardBanner1.Title = LocalQuestionsMngr.GetString("Problem Description Title");
			
			//
			// For Initializing the Wizard Sub-Title for 'PageTwo'
			// (taking from the questions resources)
			// 
			wizardBanner1.Subtitle = LocalQuestionsMngr.GetString("Problem Description Subtitle");

			//
			// For Initializing the Label Titles
			// (taking from the questions resources)
			// 
			lblProblemDescription.Text = LocalQuestionsMngr.GetString("Problem Description");
			lblStepsToReproduce.Text = LocalQuestionsMngr.GetString("Steps to Reproduce");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            this.lblProblemDescription = new System.Windows.Forms.Label();
            this.txtProblemDescription = new System.Windows.Forms.TextBox();
            this.lblStepsToReproduce = new System.Windows.Forms.Label();
            this.txtStepsToReproduce = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Name = "wizardBanner1";
            // 
            // lblProblemDescription
            // 
            this.lblProblemDescription.BackColor = System.Drawing.SystemColors.Control;
            this.lblProblemDescription.Location = new System.Drawing.Point(24, 64);
            this.lblProblemDescription.Name = "lblProblemDescription";
            this.lblProblemDescription.Size = new System.Drawing.Size(464, 16);
            this.lblProblemDescription.TabIndex = 2;
            this.lblProblemDescription.Text = "Please describe in detail the problem you are having:";
            // 
            // txtProblemDescription
            // 
            this.txtProblemDescription.AcceptsReturn = true;
            this.txtProblemDescription.Location = new System.Drawing.Point(24, 80);
            this.txtProblemDescription.Multiline = true;
            this.txtProblemDescription.Name = "txtProblemDescription";
            this.txtProblemDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtProblemDescription.Size = new System.Drawing.Size(448, 96);
            this.txtProblemDescription.TabIndex = 3;
            this.txtProblemDescription.Text = "";
            this.txtProblemDescription.TextChanged += new System.EventHandler(this.txtProblemDescription_TextChanged);
            // 
            // lblStepsToReproduce
            // 
            this.lblStepsToReproduce.BackColor = System.Drawing.SystemColors.Control;
            this.lblStepsToReproduce.Location = new System.Drawing.Point(24, 184);
            this.lblStepsToReproduce.Name = "lblStepsToReproduce";
            this.lblStepsToReproduce.Size = new System.Drawing.Size(464, 16);
            this.lblStepsToReproduce.TabIndex = 4;
            this.lblStepsToReproduce.Text = "If it can be reproduced, please explain how.";
            // 
            // txtStepsToReproduce
            // 
            this.txtStepsToReproduce.AcceptsReturn = true;
            this.txtStepsToReproduce.Location = new System.Drawing.Point(24, 200);
            this.txtStepsToReproduce.Multiline = true;
            this.txtStepsToReproduce.Name = "txtStepsToReproduce";
            this.txtStepsToReproduce.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStepsToReproduce.Size = new System.Drawing.Size(448, 96);
            this.txtStepsToReproduce.TabIndex = 5;
            this.txtStepsToReproduce.Text = "";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Control;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(472, 88);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(8, 8);
            this.label1.TabIndex = 21;
            this.label1.Text = "*";
            // 
            // PageTwo
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtStepsToReproduce);
            this.Controls.Add(this.lblStepsToReproduce);
            this.Controls.Add(this.txtProblemDescription);
            this.Controls.Add(this.lblProblemDescription);
            this.Name = "PageTwo";
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.PageTwo_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.PageTwo_SetActive);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.Controls.SetChildIndex(this.lblProblemDescription, 0);
            this.Controls.SetChildIndex(this.txtProblemDescription, 0);
            this.Controls.SetChildIndex(this.lblStepsToReproduce, 0);
            this.Controls.SetChildIndex(this.txtStepsToReproduce, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		///  [method: '<c>PageTwo_SetActive</c>' is called before this page is getting displayed]
		///  Internally calls <see cref="RequiredFieldsFilled"/>
		/// </summary>
		private void PageTwo_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Recomputed on every activation because the wizard buttons set by another page would
			// otherwise carry over to this one.
			RequiredFieldsFilled();
		}

		/// <summary>
		///  [method: '<c>PageTwo_WizardNext</c>' is called when [Next] button is pressed]
		///  If the required fields are not filled then this method will cancel the [Next] button press
		///  Internally calls <see cref="FillTheOutputString"/>
		/// </summary>
		private void PageTwo_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			// Only the problem description is required; Steps to Reproduce may be empty and is
			// written as an empty section. This check must match RequiredFieldsFilled so the
			// enabled Next button and this guard agree.
			if(txtProblemDescription.Text.Length == 0)
			{
				e.Cancel = true;
				return;
			}
				
			// As on PageOne, the section is rebuilt from scratch on each successful Next, so
			// repeated visits replace the text instead of duplicating it.
			FillTheOutputString();
		}

		/// <summary>
		///  [method: '<c>txtProblemDescription_TextChanged</c>' is called when 'Problem Description' text box value changes]
		///  Internally calls <see cref="RequiredFieldsFilled"/>
		/// </summary>
		private void txtProblemDescription_TextChanged(object sender, System.EventArgs e)
		{
			// Only the description box is wired to TextChanged, since it is the only field that
			// affects the button state.
			RequiredFieldsFilled();
		}

		/// <summary>
		///  This method is called from the methods 
		/// <list type="Bullet">
		///	<item><description><c>PageTwo_SetActive</c><see cref="PageTwo_SetActive"/></description>
		///	</item>
		///	<item><description><c>txtProblemDescription_TextChanged</c><see cref="txtProblemDescription_TextChanged"/></description>
		///	</item>
		///	</list>
		///	[method: '<c>RequiredFieldsFilled</c>' makes button navigator to go either <c>[Next]</c> or <c>[Cancel]</c> or <c>[Back]</c> buttons]
		/// </summary>
		private void RequiredFieldsFilled()
		{
			// Next is disabled while the description is empty; a description made only of spaces
			// or line breaks still counts as filled.
			if(txtProblemDescription.Text.Length == 0)
			{
				SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel);
			}
			else
			{
				SetWizardButtons(WizardButtons.Next | WizardButtons.Back | WizardButtons.Cancel);
			}
		}
		/// <summary>
		/// This method will give the collected user information in 'the  '<c>Output Information</c>
		/// </summary>		
		private void FillTheOutputString()
		{
			//
			// Initialize the 'OutputInformation' 
			//
			OutputInformation = "";
			
			//
			// Writing the section header
			//
			OutputInformation += "\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "Problem description\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "\r\n";
			
			//
			// Collect the Problem Description
			//
			OutputInformation += txtProblemDescription.Text;

			OutputInformation += "\r\n";
			OutputInformation += "\r\n";
			
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "Steps to reproduce\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "\r\n";

			// Unlike the contact page, these two fields are written as free text blocks under
			// their own headers rather than as "[key] :: value" lines, because they may span many
			// lines.
			OutputInformation += txtStepsToReproduce.Text;

			OutputInformation += "\r\n";
		}
	}
}
