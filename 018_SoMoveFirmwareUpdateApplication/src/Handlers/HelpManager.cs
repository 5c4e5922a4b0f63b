/*
 * Finds a localized CHM help file near the application and checks its checksum against a set of
 * known hashes. It opens the requested topic only when the file passes; otherwise it shows a
 * not-found or invalid message in the modal dialog also used for transfer results. The constructor
 * resolves the path once and stores it in _helpFilePath, and ShowHelp depends on that stored
 * value.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SoMove.FirmwareUpdateApplication.Properties;
using SoMove.FirmwareUpdateApplication.ViewModel;
using SoMove.FirmwareUpdateApplication.Views;
using Tools.BinaryValidation;
using Tools.CyberSecurity;

namespace SoMove.FirmwareUpdateApplication.Handlers
{
    /// <summary>
    /// This class defines methods and properties required to control Help operation on application level.
    /// </summary>
    public class HelpManager
    {
        /// <summary>
        /// Stays null if path resolution threw or the assembly location was empty.
        /// </summary>
        private string _helpFilePath;

        /// <summary>
        /// HelpManager constructor
        /// </summary>
        public HelpManager()
        {
            // Errors while resolving the path are swallowed here, so construction does not throw.
            try
            {
                SetApplicationHelpPath();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows help for the corresponding application. 
        /// </summary>
        /// <param name="helpTopic">Help Topic to display</param>
        public void ShowHelp(string helpTopic = "SoMoveFDT_FrontPage.htm")
        {
            try
            {
                // Validation runs before the empty-path check. Its three-state result chooses the
                // error text: null selects the not-found message and false the invalid one.
                bool? isValidHelpDocument = ValidateHelpDocument(_helpFilePath);

                if (!String.IsNullOrEmpty(_helpFilePath) && (isValidHelpDocument == true))
                {
                    // A null parent control opens the help viewer without an owner window, at the
                    // given topic inside the CHM.
                    Help.ShowHelp(null, _helpFilePath, HelpNavigator.Topic, helpTopic);
                }
                else
                {
                    DisplayHelpErrorMessage(isValidHelpDocument, _helpFilePath);
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Enables to set full path for Help File
        /// </summary>
        private void SetApplicationHelpPath()
        {
            // The setting is a format string whose {0} placeholder receives a culture name.
            string applicationHelpDocument = Settings.Default.ApplicationHelpPath;
            string applicationExecutingAssemblyPath = Assembly.GetExecutingAssembly().Location;

            if (!String.IsNullOrEmpty(applicationExecutingAssemblyPath))
            {
                string executingDirectory = new FileInfo(applicationExecutingAssemblyPath)?.Directory?.FullName;

                if (!string.IsNullOrEmpty(executingDirectory))
                {
                    // Help files are looked up one level above the folder of the executing
                    // assembly; GetFullPath collapses the ..\ segment.
                    string dllDirectory = Path.GetFullPath(Path.Combine(executingDirectory, 
                        @"..\"));

                    var helpDocument = String.Format(applicationHelpDocument, Thread.CurrentThread.CurrentUICulture.Name);
                    _helpFilePath = Path.Combine(dllDirectory, helpDocument);

                    if (!File.Exists(_helpFilePath))
                    {
                        // Fallback order: for UI culture fr-FR the placeholder is tried as fr-FR,
                        // then as its neutral parent fr, and finally as en.
                        helpDocument = String.Format(applicationHelpDocument, Thread.CurrentThread.CurrentUICulture.Parent.Name);
                        _helpFilePath = Path.Combine(dllDirectory, helpDocument);
                    }

                    if (!File.Exists(_helpFilePath))
                    {
                        // The English path is assigned without an existence check, so checksum
                        // validation governs what happens if that file is also absent.
                        _helpFilePath = Path.Combine(dllDirectory, String.Format(applicationHelpDocument, "en"));
                    }
                }
            }
        }

        /// <summary>
        /// Validates the help file
        /// </summary>
        /// <param name="fileName">Help file name</param>
        /// <returns>Validation result</returns>
        private bool? ValidateHelpDocument(string fileName)
        {
            bool? isValidHelpFile = new ChecksumValidator().ValidateChecksum(fileName, HelpDocumentHashRegister.PossibleChmHashKeys);

            return isValidHelpFile;
        }

        /// <summary>
        /// Displays Help error message on msgbox
        /// </summary>
        /// <param name="isValidHelpDocument">True if help document is valid</param>
        /// <param name="fileName">Help file name</param>
        private void DisplayHelpErrorMessage(bool? isValidHelpDocument, string fileName)
        {
            if (isValidHelpDocument != true)
            {
                // Both messages are formatted with the path: null from validation gives the
                // not-found text, false gives the invalid text.
                string helpErrorMessage = isValidHelpDocument == null
                    ? string.Format(Properties.Resources.Message_HelpFileNotFound, fileName)
                    : string.Format(Properties.Resources.Message_HelpFileInvalid, fileName);

                var firmwareTransferResultView = new FirmwareTransferResultView(new FirmwareTransferResultViewModel(Properties.Resources.Title_Help, helpErrorMessage, true));
                firmwareTransferResultView.ShowDialog();
            }
        }
    }
}
