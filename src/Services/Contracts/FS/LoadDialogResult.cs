/*
 * Result of a load dialog: the chosen file paths, or null when nothing was chosen.
 */
namespace Melradex.Services.Contracts.FS
{
    public struct LoadDialogResult
    {
        public string[] FilePaths { get; set; }
    }
}
