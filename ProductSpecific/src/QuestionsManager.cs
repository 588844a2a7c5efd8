using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Resources;

namespace ProductSpecific {
    // This is the required class that manages the user interface for the
    // specific troubleshooter (ProductSpecific). It instantiates at least one
    // class from the Wizard.UI assembly that in turn instantiates the
    // appropriate classes from the Wizard.Controls assembly based upon a
    // keyword found usually in a resource (.resx) file. There needs to be at
    // least one question page, or class instantiated, in the Wizard.UI
    // assembly and that needs to be added as far as the IList object for
    // the QuestionsPages property.

    public class QuestionsManager {

        private Troubleshooter.GlobalData LocalWizardGlobalData;

        // Here are some variables we'll use to retrieve certain strings
        // from the local resource file.
        private Assembly QuestionsAsm;
        private ResourceManager QuestionsMngr;
        /// <summary>
        /// Filled once in the constructor; at least one page must be present for the main wizard.
        /// </summary>
        private IList _QuestionPages = new ArrayList();

        // The constructor for this class is passed a reference to the
        // global data object created by the main Troubleshooter.
        public QuestionsManager(ref Troubleshooter.GlobalData WizardGlobalData) {

            // Store the reference to the global data object.
            LocalWizardGlobalData = WizardGlobalData;

            // This code obtains certain strings from a resource file local
            // to this project (ProductSpecific).
            this.QuestionsAsm = Assembly.GetExecutingAssembly();
            // The base name must match the embedded resource name exactly; with a wrong name the
            // lookups below throw MissingManifestResourceException when first called.
            this.QuestionsMngr = new ResourceManager("ProductSpecific.resources",
                           QuestionsAsm);
            // GetString returns null when a key is absent, so a renamed key leaves the global data
            // field null rather than failing.
            LocalWizardGlobalData.ProductSpecificWelcomeMessage = QuestionsMngr.GetString("Product Specific Welcome Note");
            LocalWizardGlobalData.ProductSpecificUploadNotes = QuestionsMngr.GetString("Product Specific Upload Note");

            // Create instances of our question pages.
            this._QuestionPages.Add(new PageOne(ref WizardGlobalData, ref this.QuestionsMngr));
            // Pages are added in display order, so PageOne is shown before PageTwo; both share
            // this ResourceManager.
            this._QuestionPages.Add(new PageTwo(ref WizardGlobalData, ref this.QuestionsMngr));
        }

        // This is the important function in this class. It returns
        // the question pages for the specific troubleshooter (TS).
        // The main Troubleshooter object will incorporate these pages to
        // the overall list of pages for this TS. It needs an implementation
        // of the IList object.
        public IList QuestionPages {
            get {
                // Returns the live list, so callers that add or remove items change this manager's
                // pages.
                return _QuestionPages;
            }
        }
    }
}
