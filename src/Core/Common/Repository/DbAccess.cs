/*
 * Opens two database sessions, one to an admin database and one to a domain database whose login
 * comes from a project row stored in the admin database. The constructor opens the admin session,
 * reads the project row for the given id, builds the domain connection from the admin settings
 * plus that row's login fields, then opens the domain session; if any later step fails, the admin
 * session is closed and the error rethrown. ExecuteUpdate runs a raw SQL statement in a domain
 * transaction and records its change number on the admin project row. UpdateDataBaseVersions
 * writes revision parts to the project and LICENSE rows, and Dispose closes both sessions once.
 */
using System;
using System.Linq;
using Melradex.DataModel.EntitiesFramework.Core;
using Melradex.DataModel.EntitiesFramework.Repository;
using Melradex.Shared.DataConnection;
using Melradex.Shared.Log;
using Melradex.Shared.MelradexException;

namespace Melradex.Core.Common.Repository
{
    public class DbAccess : IDisposable, Contracts.IDbAccess
    {
        readonly Melradex.DataModel.EntitiesFramework.OrmExecuter _adminConnection;
        readonly Melradex.DataModel.EntitiesFramework.OrmExecuter _domainConnection;
        /// <summary>
        /// Text form of the row's proj_id, used as the filter whenever this class writes to the
        /// project row.
        /// </summary>
        string _domainId;
        private bool _disposed = false;

        /// <summary>
        /// Kept so the domain connection can reuse the admin server, database and site settings.
        /// </summary>
        public ConnectionInfo adminConnectionInfo { get; }

        public OrmRecord DomainRecord { get; }

        /// <summary>
        /// Create connection to admin DB and to Domain DB
        /// </summary>
        /// <param name="connInfo">Connection Info for admin DB</param>
        /// <param name="domainId">Domain Project Id </param>
        public DbAccess(ConnectionInfo connInfo, Int32 domainId)
        {
            if (connInfo == null)
            {
                throw new ArgumentNullException();
            }
            adminConnectionInfo = connInfo;
            _adminConnection = new Melradex.DataModel.EntitiesFramework.OrmExecuter(connInfo);
            // The admin session must be open before GetDomainInfo can query the project table.
            _adminConnection.TemporarySession.DbOpen();
            try
            {
                DomainRecord = GetDomainInfo(domainId);
                _domainId = DomainRecord["proj_id"].ToString();
                var domainConnectionInfo = CreateDomainConnectionInfo(adminConnectionInfo, DomainRecord);
                _domainConnection = new Melradex.DataModel.EntitiesFramework.OrmExecuter(domainConnectionInfo);
                _domainConnection.TemporarySession.DbOpen();
            }
            catch
            {
                // No object is returned to dispose, so the open admin connection is closed here.
                _adminConnection.TemporarySession.DbClose();
                throw;
            }
        }

        /// <summary>
        /// Read Domain Information
        /// </summary>
        /// <param name="domainId">Domain Project ID</param>
        /// <returns>Return domain info as OrmRecord</returns>
        public OrmRecord GetDomainInfo(Int32 domainId)
        {
            OrmRecord returnVal;
            using (var p = _adminConnection.TemporarySession.From(x => x.project)
                .Where(x => x.proj_id == domainId))
            {
                // A failed query surfaces from First() itself; no row for the id gives
                // MelradexBaseException.
                returnVal = p.First();
                if (returnVal == null)
                {
                    throw new MelradexBaseException();
                }

                // An exception recorded on the query object is logged and rethrown as
                // MelradexBaseException, even when a row came back.
                if (p.LastException != null)
                {
                    MELRADEXLogger.Log(p.LastException.ToString());
                    throw new MelradexBaseException(p.LastException.ToString());
                }
            }
            return returnVal;
        }

        public void ExecuteUpdate(OrmRecord update)
        {
            if (update == null)
            {
                throw new ArgumentNullException();
            }
            // The record must carry SQL_STATMENT, valid_error_no and chg_no columns; a missing one
            // fails before any work starts.
            var statement = update["SQL_STATMENT"].ToString();
            // The transaction is opened first so that a failed statement can be rolled back before
            // the error is judged.
            _domainConnection.TemporarySession.TransactionStart();
            using (var p = _domainConnection.TemporarySession.Raw(statement))
            {
                p.Execute();
                if (p.LastException != null)
                {
                    _domainConnection.TemporarySession.TransactionAbort();
                    // A failure whose valid_error_no is accepted by
                    // RepositoryHelper.IsErrorAllowed is not thrown, and processing goes on to
                    // record the change number.
                    if (!RepositoryHelper.IsErrorAllowed(update["valid_error_no"].ToString()))
                    {
                        MELRADEXLogger.Log(p.LastException.ToString());
                        throw new MelradexBaseException(p.LastException.ToString());
                    }
                }
                // The change number is written to the admin project row even after an allowed
                // error, so the stored number still moves past this update.
                var changeNumber = update["chg_no"].ToString();
                using (var r = _adminConnection.TemporarySession.Update(x => x.project).Column(x => x.SQL_UPD_NUM, changeNumber).Where(x => x.proj_id == _domainId))
                {
                    r.Execute();
                    if (r.LastException != null)
                    {
                        // If the admin write fails, the domain transaction is aborted, so the
                        // statement is not committed without its recorded number.
                        _domainConnection.TemporarySession.TransactionAbort();
                        MELRADEXLogger.Log(r.LastException.ToString());
                        throw new MelradexBaseException(r.LastException.ToString());
                    }
                }

                // Commit happens only when the statement itself succeeded, because an allowed
                // error has already aborted the transaction.
                if (p.LastException == null)
                {
                    _domainConnection.TemporarySession.TransactionCommit();
                }
            }
        }

        public void UpdateDataBaseVersions(Repository.Helpers.DbUpdatesVersion dbUpdatesVersion)
        {
            var splittedDomainRevision = dbUpdatesVersion.DomainRevision.Split('.');
            var splittedAdminRevision = dbUpdatesVersion.AdminRevision.Split('.');
            if (splittedDomainRevision.Length < 4 || splittedAdminRevision.Length < 4)
            {
                throw new ArgumentException("Incorrect Revision");
            }
            using (var domainUpdate = _adminConnection.TemporarySession.Update(x => x.project)
                .Column(x => x.SQL_UPD_NUM, dbUpdatesVersion.DomainLastSqlUpdNum)
                .Column(x => x.REV_SOFTWARE, dbUpdatesVersion.DomainRevision)
                .Column(x => x.RTM, RepositoryHelper.ConverRevisionToRtmNumber(splittedDomainRevision[0]))
                .Column(x => x.SP, splittedDomainRevision[1])
                .Column(x => x.HF, splittedDomainRevision[2])
                .Column(x => x.BUILD, splittedDomainRevision[3])
                .Where(x => x.proj_id == _domainId))
            {
                domainUpdate.Execute();
                if (domainUpdate.LastException != null)
                {
                    MELRADEXLogger.Log(domainUpdate.LastException.ToString());
                    throw new MelradexBaseException(domainUpdate.LastException.ToString());
                }
            }

            // Admin versions go to the LICENSE row with SOFTWARE_ID 1. This runs only if the
            // project update above did not throw.
            using (var adminUpdate = _adminConnection.TemporarySession.Update(x => x.LICENSE)
                .Column(x => x.SQL_UPD_NUM, dbUpdatesVersion.AdminLastSqlUpdNum)
                .Column(x => x.REV_SOFTWARE, dbUpdatesVersion.AdminRevision)
                .Column(x => x.RTM, RepositoryHelper.ConverRevisionToRtmNumber(splittedAdminRevision[0]))
                .Column(x => x.SP, splittedAdminRevision[1])
                .Column(x => x.HF, splittedAdminRevision[2])
                .Column(x => x.BUILD, splittedAdminRevision[3])
                .Where(x => x.SOFTWARE_ID == 1))
            {
                adminUpdate.Execute();
                if (adminUpdate.LastException != null)
                {
                    MELRADEXLogger.Log(adminUpdate.LastException.ToString());
                    throw new MelradexBaseException(adminUpdate.LastException.ToString());
                }
            }

        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Builds the domain connection from the admin Application, DBMS, Server, Database and site
        /// fields, swapping in the project login name and password. The login name is passed a
        /// second time in the tenth position, and the last argument is proj_id.
        /// </summary>
        private static ConnectionInfo CreateDomainConnectionInfo(ConnectionInfo adminConnectionInfo, OrmRecord domainInfo)
        {
            if (adminConnectionInfo == null || domainInfo == null)
            {
                throw new ArgumentNullException();
            }

            return new ConnectionInfo(
                adminConnectionInfo.Application,
                adminConnectionInfo.DBMS,
                adminConnectionInfo.Server,
                adminConnectionInfo.Database,
                domainInfo["proj_log_name"].ToString(),
                domainInfo["proj_log_pass"].ToString(),
                adminConnectionInfo.Plant,
                adminConnectionInfo.Area,
                adminConnectionInfo.Unit,
                domainInfo["proj_log_name"].ToString(),
                adminConnectionInfo.EngProjId,
                domainInfo["proj_id"].ToString());
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here without closing anything again.
            if (_disposed)
                return;

            // When disposing is false, the sessions are left alone and only the flag is set.
            if (disposing)
            {
                _adminConnection.TemporarySession.DbClose();
                _domainConnection.TemporarySession.DbClose();
            }

            _disposed = true;
        }
    }

}
