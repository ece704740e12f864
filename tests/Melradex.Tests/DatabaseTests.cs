/*
 * Every test reads intools.ini in the working folder, and WithSchemaPassword rewrites that file
 * for the length of one call, so the class joins the "intools.ini" xUnit collection, whose tests
 * run one at a time. The tests rely on shared database rows. The tests that change those rows
 * first reset them through Scalar. Scalar also reads the results back over its own admin
 * connection. Update builds the rows that ExecuteUpdate takes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Melradex.Core.Common.Repository;
using Melradex.Core.Common.Repository.Helpers;
using Melradex.DataModel.EntitiesFramework.Core;
using Melradex.Shared.Configuration.Core;
using Melradex.Shared.DataConnection;
using Melradex.Shared.MelradexException;
using MySqlConnector;
using Xunit;

namespace Melradex.Tests
{
    /// <summary>
    /// Admin connection info and DbAccess against the MariaDB that tests/run provides, with the
    /// databases, logins and rows of TestData/test-database.sql.
    /// </summary>
    [Collection("intools.ini")]
    public class DatabaseTests
    {
        /// <summary>
        /// Each read calls the service again, so it reflects intools.ini as it stands at that
        /// moment.
        /// </summary>
        private static ConnectionInfo Admin
        {
            get { return AdminConnectionInfoService.GetAdminConnectionInfo(); }
        }

        [Fact]
        public void WithoutLogIdTheLoginComesFromIntoolsLogin()
        {
            ConnectionInfo info = AdminConnectionInfoService.GetAdminConnectionInfo("SCHEMALOGIN");

            // Comparing all four values as one array makes a failure show every field at once.
            Assert.Equal(new[] { "LOCALHOST", "MELRADEX", "MELRADEX_ADMIN", "ADMINPASS1" }, new[] { info.Server, info.Database, info.Login, info.Password });
        }

        [Fact]
        public void WithoutLogIdAnEmptyIntoolsLoginOrAWrongPasswordIsRefused()
        {
            var empty = Assert.Throws<MelradexBaseException>(() => AdminConnectionInfoService.GetAdminConnectionInfo("EMPTYLOGINS"));
            var wrong = WithSchemaPassword("WrongPass1", () => Assert.Throws<MelradexBaseException>(() => AdminConnectionInfoService.GetAdminConnectionInfo("SCHEMALOGIN")));

            // The two refusals are told apart by how their messages start: a missing login versus
            // a failed connection.
            Assert.StartsWith("Security problem", empty.Message);
            Assert.StartsWith("Cannot connect", wrong.Message);
        }

        [Fact]
        public void WithoutLogIdALongSchemaPasswordIsDecrypted()
        {
            // The password is stored the way Encryptor.Decrypt reads it: a LocalMachine DPAPI blob
            // in Base64. It can only be decrypted on this same machine.
            byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes("MixedCase1"), null, DataProtectionScope.LocalMachine);

            ConnectionInfo info = WithSchemaPassword(Convert.ToBase64String(encrypted), () => AdminConnectionInfoService.GetAdminConnectionInfo("SCHEMALOGIN"));

            // The wrong-password case throws "Cannot connect", so getting here without an
            // exception shows the decrypted value was accepted.
            Assert.Equal("MELRADEX_ADMIN", info.Login);
        }

        [Fact]
        public void DbAccessReadsTheProjectRowAndRefusesAnUnknownId()
        {
            using (var access = new DbAccess(Admin, 1))
            {
                Assert.Equal("PROJ_LOGIN", access.DomainRecord["proj_log_name"]);
            }
            // Project 99 has no row, and the constructor throws instead of building an access
            // object without a record.
            Assert.Throws<MelradexBaseException>(() => new DbAccess(Admin, 99));
        }

        [Fact]
        public void ExecuteUpdateCommitsAGoodStatementAndRecordsItsChangeNumber()
        {
            // Emptying the table first means the count below sees only this test's insert.
            Scalar("DELETE FROM upd_test");
            using (var access = new DbAccess(Admin, 1))
            {
                // A valid_error_no of "0" allows no error. The chg_no of "11" should be written to
                // SQL_UPD_NUM.
                access.ExecuteUpdate(Update("INSERT INTO upd_test VALUES (11)", "0", "11"));
            }

            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM upd_test WHERE n = 11"));
            Assert.Equal("11", Scalar("SELECT SQL_UPD_NUM FROM project WHERE proj_id = 1"));
        }

        [Fact]
        public void ExecuteUpdateRollsAFailingStatementBackAndRecordsOnlyAnAllowedError()
        {
            // The project login may insert into upd_test but not update project: the failure also
            // shows which login the project connection uses.
            const string failing = "INSERT INTO upd_test VALUES ({0}); UPDATE project SET proj_log_pass = 'x'";
            Scalar("DELETE FROM upd_test");
            // Setting a known starting number lets the test show that the refused update left it
            // unchanged.
            Scalar("UPDATE project SET SQL_UPD_NUM = 20");
            using (var access = new DbAccess(Admin, 1))
            {
                var refused = Assert.Throws<MelradexBaseException>(() => access.ExecuteUpdate(Update(string.Format(failing, 21), "0", "21")));
                Assert.Contains("PROJ_LOGIN", refused.Message);
                Assert.Equal("20", Scalar("SELECT SQL_UPD_NUM FROM project WHERE proj_id = 1"));

                access.ExecuteUpdate(Update(string.Format(failing, 22), "1142", "22"));
            }

            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM upd_test"));
            Assert.Equal("22", Scalar("SELECT SQL_UPD_NUM FROM project WHERE proj_id = 1"));
        }

        [Fact]
        public void UpdateDataBaseVersionsWritesProjectAndLicenseAndRefusesAShortRevision()
        {
            using (var access = new DbAccess(Admin, 1))
            {
                // AdminRevision has only three parts, so the call throws. This happens even though
                // DomainRevision is well formed.
                Assert.Throws<ArgumentException>(() => access.UpdateDataBaseVersions(new DbUpdatesVersion { DomainRevision = "9.1.2.3", AdminRevision = "9.1.2", DomainLastSqlUpdNum = 99, AdminLastSqlUpdNum = 99 }));
                // Joining without a condition pairs every project row with every LICENSE row, so a
                // count of 0 means neither table holds 99.
                Assert.Equal("0", Scalar("SELECT COUNT(*) FROM project JOIN LICENSE WHERE project.SQL_UPD_NUM = 99 OR LICENSE.SQL_UPD_NUM = 99"));

                access.UpdateDataBaseVersions(new DbUpdatesVersion { DomainRevision = "12.1.2.345", AdminRevision = "13.4.5.678", DomainLastSqlUpdNum = 31, AdminLastSqlUpdNum = 32 });
            }

            Assert.Equal("31 12.1.2.345 12 1 2 345", Scalar("SELECT CONCAT_WS(' ', SQL_UPD_NUM, REV_SOFTWARE, RTM, SP, HF, BUILD) FROM project WHERE proj_id = 1"));
            Assert.Equal("32 13.4.5.678 13 4 5 678", Scalar("SELECT CONCAT_WS(' ', SQL_UPD_NUM, REV_SOFTWARE, RTM, SP, HF, BUILD) FROM LICENSE WHERE SOFTWARE_ID = 1"));
        }

        private static OrmRecord Update(string statement, string validErrorNo, string changeNumber)
        {
            return new OrmRecord { ["SQL_STATMENT"] = statement, ["valid_error_no"] = validErrorNo, ["chg_no"] = changeNumber };
        }

        /// <summary>
        /// Runs sql as the admin login, apart from the library, and gives its first value as text.
        /// </summary>
        private static string Scalar(string sql)
        {
            // A separate connection shares no session or transaction with DbAccess, so it sees
            // only committed data.
            using (var connection = new MySqlConnection("Server=localhost;Database=MELRADEX;User ID=MELRADEX_ADMIN;Password=ADMINPASS1"))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Runs action while [DATABASE]'s SecuritySchemaPassword in intools.ini is password.
        /// </summary>
        private static T WithSchemaPassword<T>(string password, Func<T> action)
        {
            string original = File.ReadAllText("intools.ini");
            // The pattern replaces the rest of every line that starts with the key, in any section
            // and in any case. "${1}" keeps the group number apart from a password that begins
            // with a digit.
            File.WriteAllText("intools.ini", Regex.Replace(original, "(?im)^(SecuritySchemaPassword=)[^\r\n]*", "${1}" + password));
            try
            {
                return action();
            }
            finally
            {
                // Restoring in finally puts the file back even when the action or its assertion
                // throws.
                File.WriteAllText("intools.ini", original);
            }
        }
    }
}
