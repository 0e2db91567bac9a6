/*
 * Pairs the current dictation file spec, which the base class holds, with the new file spec to
 * rename it to.
 */
namespace SpExec.WebDrive.Client.ThreadParams
{
    public class RenameDictationThreadParam : SingleDictationOperationThreadParam
    {
        #region Properties

        public string NewDictationFileSpec { get; private set; }

        #endregion

        public RenameDictationThreadParam(string dictationFileSpec, string newDictationFileSpec) : base(dictationFileSpec)
        {
            this.NewDictationFileSpec = newDictationFileSpec;
        }
    }
}
