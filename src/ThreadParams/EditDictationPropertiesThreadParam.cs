/*
 * Bundles an EditDictationPropertiesVM with either a simple-player flag or a check-in type, chosen
 * by which constructor is used. OpenedDictations stays writable so a list of opened paths can be
 * attached later.
 */
using SpExec.WebDrive.Client.ViewModels.MultipleDictationOperations;

namespace SpExec.WebDrive.Client.ThreadParams
{
    public class EditDictationPropertiesThreadParam : WebDriveThreadParamBase
    {
        #region Properties

        public EditDictationPropertiesVM ViewModel { get; private set; }

        public EditDictationPropertiesCheckInType CheckInType { get; private set; }

        public bool IsSimplePlayer { get; private set; }

        public string[] OpenedDictations { get; set; }

        #endregion

        /// <summary>
        /// CheckInType keeps its default enum value here, and the other constructor leaves
        /// IsSimplePlayer false.
        /// </summary>
        public EditDictationPropertiesThreadParam(EditDictationPropertiesVM viewModel, bool isSimplePlayer)
        {
            this.ViewModel = viewModel;
            this.IsSimplePlayer = isSimplePlayer;
        }

        public EditDictationPropertiesThreadParam(EditDictationPropertiesVM viewModel, EditDictationPropertiesCheckInType checkInType)
        {
            this.ViewModel = viewModel;
            this.CheckInType = checkInType;
        }
    }
}
