namespace Melradex.DataModel.EntitiesFramework.Repository
{
    /// <summary>
    /// Rules DbAccess applies to the update rows and revisions it writes.
    /// </summary>
    public static class RepositoryHelper
    {
        /// <summary>
        /// A statement's error is allowed when its row names an error number: not empty, not "0".
        /// </summary>
        public static bool IsErrorAllowed(string validErrorNo)
        {
            return !string.IsNullOrEmpty(validErrorNo) && validErrorNo != "0";
        }

        /// <summary>
        /// The RTM number of a revision "RTM.SP.HF.BUILD", from its first part.
        /// </summary>
        public static int ConverRevisionToRtmNumber(string revisionPart)
        {
            return int.Parse(revisionPart);
        }
    }
}
