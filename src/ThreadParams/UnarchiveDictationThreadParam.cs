/*
 * The base class holds the existing dictation spec, and this class adds the target spec given at
 * construction.
 */
namespace SpExec.WebDrive.Client.ThreadParams
{
    public class UnarchiveDictationThreadParam : SingleDictationOperationThreadParam
    {
        #region Properties

        public string NewDictationFileSpec { get; private set; }

        #endregion

        public UnarchiveDictationThreadParam(string dictationFileSpec, string newDictationFileSpec) : base(dictationFileSpec)
        {
            this.NewDictationFileSpec = newDictationFileSpec;
        }
    }
}
