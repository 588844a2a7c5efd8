using System.Reflection;
using System.Resources;

namespace Troubleshooter {
  /// <summary>
  /// Plain mutable holder with public fields and no constructor logic; every string starts null, so
  /// readers must treat null as "not yet set" rather than empty.
  /// </summary>
  public class GlobalData {
    // Resource manager and assembly info
    public Assembly MyAssembly;
    // The manager must be associated with the locale of the text entries
    // in the resource file to retreive locale-specific resources 
    public ResourceManager MyManager;
    // Contains data about final welcome message information
    public string ProductSpecificWelcomeMessage =null;
    /// <summary>
    /// Left null until set, like the welcome message above.
    /// </summary>
    public string ProductSpecificUploadNotes    =null;
    // Name of the log file where troubleshooter findings are stored
    public string TroubleShooterPath =null;
    // Folder to write files to
    public string SupportFolderPath =null;
    // Path of product containing the troubleshooter
    public string ProductPath =null;
    // Path of suite containing the <product>.
    public string SuitePath =null;
  }
}
