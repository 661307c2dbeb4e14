/*
 * Holds constant directory names for shared, input and output files, plus a relative
 * parent-directory step.
 */
namespace Valdero.Data
{
    public sealed class FileTransferConstant
    {
        public const string ParentDirectory = "../";
        public const string SharedFileDirectory = "Shared";
        public const string InputFileDirectory = "Input";
        public const string OutputFileDirectory = "Output";
    }
}
