namespace Melradex.Core.Common.Repository.Helpers
{
    /// <summary>
    /// The versions DbAccess.UpdateDataBaseVersions writes: revisions as "RTM.SP.HF.BUILD" and the
    /// numbers of the last SQL updates run, for the project and for the administration database.
    /// </summary>
    public class DbUpdatesVersion
    {
        public string DomainRevision { get; set; }

        public string AdminRevision { get; set; }

        public int DomainLastSqlUpdNum { get; set; }

        public int AdminLastSqlUpdNum { get; set; }
    }
}
