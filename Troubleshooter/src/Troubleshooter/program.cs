/*
 * Entry point that prepares shared state and launches the troubleshooting wizard. It builds one
 * GlobalData holding the resource manager and paths, then runs three checks in order: recreate an
 * empty support folder, read the product and suite registry key names from troublecfg.xml, and
 * resolve both install paths from the registry. Each failing check shows a localized error and
 * leaves its flag false, and the wizard starts only when all three flags are true. The same
 * GlobalData is handed by ref to every page, so the pages share its paths and strings.
 */
using System;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Resources;
using System.IO;
using Wizard.Controls;
using Wizard.UI;

using ProductSpecific;

namespace Troubleshooter
{
	public class program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			GlobalData GlobalWizardData = new GlobalData();
			GlobalWizardData.MyAssembly = Assembly.GetExecutingAssembly();
			GlobalWizardData.MyManager = new ResourceManager("Troubleshooter.resources", GlobalWizardData.MyAssembly);
			GlobalWizardData.TroubleShooterPath = Environment.CurrentDirectory;
			GlobalWizardData.SupportFolderPath = GlobalWizardData.TroubleShooterPath+@"\support";

			// Make sure support directory is free
			bool bSupportDirFree = false;
			try
			{
				if (Directory.Exists(GlobalWizardData.SupportFolderPath))
				{
					// Any earlier support output is removed recursively so the folder starts
					// empty; a locked file makes this throw, which shows the error and blocks the
					// wizard.
					Directory.Delete(GlobalWizardData.SupportFolderPath, true);
				}
				Directory.CreateDirectory(GlobalWizardData.SupportFolderPath);
				bSupportDirFree = true;
			}
			catch (Exception) 
			{
				MessageBox.Show(GlobalWizardData.MyManager.GetString("Support Folder Not Free"),GlobalWizardData.MyManager.GetString("Wizard Heading"),MessageBoxButtons.OK,MessageBoxIcon.Error);
			}

			/// Load the XML document
			bool bConfigApproved=false;
			string sProductKey ="";
			string sSuiteKey ="";
			XmlTextReader textReader = null;
			try
			{
				textReader = new XmlTextReader("troublecfg.xml");
				// Resolvers are set to null on the text reader, the validating reader and the
				// document, so no external resources are fetched while loading.
				textReader.XmlResolver = null;
				XmlValidatingReader reader = new XmlValidatingReader(textReader);
				reader.XmlResolver = null;
				reader.ValidationType = ValidationType.None;
				reader.EntityHandling = EntityHandling.ExpandEntities;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(reader);
				// A missing usekey or suitekey node makes SelectSingleNode return null, so the
				// InnerText access throws into the catch below and bConfigApproved stays false.
				sProductKey = doc.SelectSingleNode("//Classes//usekey").InnerText;
				sSuiteKey = doc.SelectSingleNode("//Classes//suitekey").InnerText;
				bConfigApproved=true;
			}
			catch (Exception) 
			{
				MessageBox.Show(GlobalWizardData.MyManager.GetString("XML Configuration Load Error"),GlobalWizardData.MyManager.GetString("Wizard Heading"),MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				if (textReader != null)
					textReader.Close();
			}
			/// Show an error if the product is not installed
			/// Show an error if the suite is not installed
			/// Read the registry for the installation
			RegistryKey rk;
			bool bInstallPathsFound = false;
			try
			{
				// If the key is absent, OpenSubKey returns null, so GetValue throws and the
				// product-not-installed message is shown.
				rk = Registry.LocalMachine.OpenSubKey(sProductKey);
				GlobalWizardData.ProductPath = rk.GetValue("path").ToString();
				rk.Close();
				// A trailing backslash is ensured so callers can append file names directly, for
				// example ...\App becomes ...\App\.
				if (!GlobalWizardData.ProductPath.EndsWith(@"\"))
					GlobalWizardData.ProductPath += @"\";
				rk = Registry.LocalMachine.OpenSubKey(sSuiteKey);
				GlobalWizardData.SuitePath = rk.GetValue("path").ToString();
				rk.Close();
				if (!GlobalWizardData.SuitePath.EndsWith(@"\"))
					GlobalWizardData.SuitePath += @"\";
				bInstallPathsFound = true;
			}
			catch (Exception) 
			{
				MessageBox.Show(GlobalWizardData.MyManager.GetString("Product Not Installed"),GlobalWizardData.MyManager.GetString("Wizard Heading"),MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// Build the questions
			// Start the WizardSheet
			if (bSupportDirFree)
			{
				if (bConfigApproved)
				{
					if (bInstallPathsFound)
					{ 
						WizardSheet sheet = new WizardSheet();
						sheet.Text = GlobalWizardData.MyManager.GetString("Wizard Heading");
						sheet.Icon = (Icon) GlobalWizardData.MyManager.GetObject("Application Icon");
						QuestionsManager thisQuestions = new QuestionsManager(ref GlobalWizardData);
						// Page order is welcome, then the generated question pages, then system
						// information, then completion.
						sheet.Pages.Add(new WelcomePage(ref GlobalWizardData));
						foreach(InternalWizardPage qPage in thisQuestions.QuestionPages)
						{
							sheet.Pages.Add(qPage);
						}
						sheet.Pages.Add(new SystemInformation(ref GlobalWizardData));
						sheet.Pages.Add(new CompletePage(ref GlobalWizardData));
						sheet.BackButton.Text = GlobalWizardData.MyManager.GetString("Back Button");
						sheet.NextButton.Text = GlobalWizardData.MyManager.GetString("Next Button");
						sheet.FinishButton.Text = GlobalWizardData.MyManager.GetString("Finish Button");
						sheet.CancelButton.Text = GlobalWizardData.MyManager.GetString("Cancel Button");
						Application.Run(sheet);
					}
				}
			}
		}

		public program()
		{
		}
	}
}
