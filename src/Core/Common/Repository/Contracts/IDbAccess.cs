using Melradex.Core.Common.Repository.Helpers;
using Melradex.DataModel.EntitiesFramework.Core;

namespace Melradex.Core.Common.Repository.Contracts
{
    /// <summary>
    /// Access to the administration database for one project.
    /// </summary>
    public interface IDbAccess
    {
        OrmRecord GetDomainInfo(int domainId);

        void ExecuteUpdate(OrmRecord update);

        void UpdateDataBaseVersions(DbUpdatesVersion dbUpdatesVersion);
    }
}
