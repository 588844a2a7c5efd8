// Stand-in for Wizard.Controls, the banner and sidebar of the wizard framework that the
// Troubleshooter's pages derive from (outside code that no registry serves).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.Controls
{
	/// <summary>
	/// The band across the top of an inner page: title, subtitle and a logo on the right.
	/// </summary>
	public class WizardBanner : UserControl
	{
		private Label title = new Label();
		private Label subtitle = new Label();
		private PictureBox logo = new PictureBox();

		public WizardBanner()
		{
			BackColor = SystemColors.Window;
			Height = 64;
			title.Font = new Font(Font, FontStyle.Bold);
			title.SetBounds(16, 8, 400, 18);
			subtitle.SetBounds(32, 28, 384, 32);
			logo.SetBounds(428, 4, 56, 56);
			logo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			logo.SizeMode = PictureBoxSizeMode.CenterImage;
			Controls.AddRange(new Control[] { title, subtitle, logo });
		}

		public string Title
		{
			get { return title.Text; }
			set { title.Text = value; }
		}

		public string Subtitle
		{
			get { return subtitle.Text; }
			set { subtitle.Text = value; }
		}

		public Image LogoGraphic
		{
			get { return logo.Image; }
			set { logo.Image = value; }
		}
	}

	/// <summary>
	/// The picture down the left of the welcome and completion pages.
	/// </summary>
	public class WizardSidebar : UserControl
	{
		private PictureBox picture = new PictureBox();

		public WizardSidebar()
		{
			Width = 164;
			picture.Dock = DockStyle.Fill;
			picture.SizeMode = PictureBoxSizeMode.StretchImage;
			Controls.Add(picture);
		}

		public Image SidebarGraphic
		{
			get { return picture.Image; }
			set { picture.Image = value; }
		}
	}
}
