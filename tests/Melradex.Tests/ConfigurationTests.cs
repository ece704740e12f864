/*
 * Checks the INI configuration handler and the services built on it against an intools.ini in the
 * working folder that holds DATABASE, HANDLER and ODBCPROFILE sections. The tests read through the
 * handler, through the service facade that dispatches by name, and through the raw kernel32
 * profile-string call, which keeps the file's case where the handler upper-cases. Every test
 * shares one handler instance per application domain. Tests that add categories or keys delete
 * them again, and the write test restores the file. One test starts a fresh application domain so
 * that the handler searches for the file again along Path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melradex.Services;
using Melradex.Shared.Configuration.Core;
using Melradex.Shared.DataConnection;
using Melradex.Shared.MelradexException;
using Xunit;

namespace Melradex.Tests
{
    /// <summary>
    /// The tests that read, rewrite or change intools.ini (on disk or as the handler holds it) run
    /// one at a time.
    /// </summary>
    [CollectionDefinition("intools.ini")]
    public class IniFileCollection
    {
    }

    /// <summary>
    /// Putting this class in the intools.ini collection makes xUnit run its tests one after another
    /// rather than in parallel.
    /// </summary>
    [Collection("intools.ini")]
    public class ConfigurationTests
    {
        /// <summary>
        /// Each access returns the same shared instance, so a change made by one test is visible to
        /// the next one in this domain.
        /// </summary>
        private static IniConfigurationHandler Handler
        {
            get { return IniConfigurationHandler.ConfigurationHandler; }
        }

        [Fact]
        public void FacadeServicesAreCalledByName()
        {
            var facade = new ConfigurationCoreServiceFacade();
            // CallService picks the service by its name string and returns object, so the result
            // is cast to what that service gives.
            var info = (ConnectionInfo)facade.CallService("GetAdminConnectionInfo", new ServiceEventArgs());
            // The position of HANDLER is looked up rather than fixed, so the by-index service is
            // checked at wherever the file puts that section.
            int handler = Array.IndexOf(Handler.GetCategories(), "HANDLER");

            Assert.Equal(new[] { "LOCALHOST", "MELRADEX", "MELRADEX_ADMIN", "ADMINPASS1" }, new[] { info.Server, info.Database, info.Login, info.Password });
            Assert.Equal(DatabaseType.MySql, info.DBMS);
            // Lower-case section and key names still find the value, which comes back upper-cased.
            Assert.Equal("HELLO WORLD", facade.CallService("GetIniValueByName", new ServiceEventArgs("handler", "greeting")));
            // Key 1 of HANDLER is URL, and its value A=B shows that only the first equals sign
            // splits the key from the value.
            Assert.Equal("A=B", facade.CallService("GetIniValueByIndex", new ServiceEventArgs(handler, 1)));
            Assert.Equal(new[] { "GREETING", "URL" }, facade.CallService("GetIniCategoryKeys", new ServiceEventArgs("HANDLER")));
        }

        [Fact]
        public void AdminConnectionInfoReadsAnOdbcDbParmAndRefusesAnUnknownDbms()
        {
            // The section name is given in mixed case, and the expected values show one DSN
            // filling both Server and Database.
            ConnectionInfo info = AdminConnectionInfoService.GetAdminConnectionInfo("OdbcProfile");
            // A profile missing from the file is expected to fail with the service's own
            // exception, wrapping an ArgumentException.
            var error = Assert.Throws<MelradexBaseException>(() => AdminConnectionInfoService.GetAdminConnectionInfo("NOSUCHPROFILE"));

            Assert.Equal(DatabaseType.Watcom, info.DBMS);
            Assert.Equal(new[] { "MELRADEX_DSN", "MELRADEX_DSN", "ODBC_USER", "ODBCPASS" }, new[] { info.Server, info.Database, info.Login, info.Password });
            Assert.IsType<ArgumentException>(error.InnerException);
        }

        [Fact]
        public void WithoutAnIniInTheCurrentFolderEachFolderOfPathIsSearched()
        {
            // The random temp folder serves as a current folder with no intools.ini, and its
            // subfolder found holds one with a FOUND section.
            string empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string found = Directory.CreateDirectory(Path.Combine(empty, "found")).FullName;
            File.WriteAllText(Path.Combine(found, "intools.ini"), "[FOUND]\nWhere=path\n");
            // The current folder and Path are process-wide, so they are saved here and put back in
            // the finally block for the other tests.
            string folder = Environment.CurrentDirectory;
            string path = Environment.GetEnvironmentVariable("Path");
            // The handler reads intools.ini once per application domain: a new one searches again.
            AppDomain domain = AppDomain.CreateDomain("ini search", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                Environment.CurrentDirectory = empty;
                // A folder that does not exist comes first in Path, so the search has to skip it
                // and go on to the next entry.
                Environment.SetEnvironmentVariable("Path", Path.Combine(empty, "missing") + ";" + found);
                // ReadFoundValue runs inside the new domain, where the handler is built for the
                // first time under the changed folder and Path.
                domain.DoCallBack(ReadFoundValue);
            }
            finally
            {
                Environment.CurrentDirectory = folder;
                Environment.SetEnvironmentVariable("Path", path);
            }

            // The value arrives upper-cased as the handler reads it, and it is passed back as
            // domain data because the callback returns nothing.
            Assert.Equal("PATH", domain.GetData("value"));
            AppDomain.Unload(domain);
        }

        [Fact]
        public void RawIniValueKeepsItsCaseThroughKernel32()
        {
            // The count returned with the string is its length: the stored value has 10
            // characters.
            Assert.Equal(new KeyValuePair<int, string>(10, "MixedCase1"), AdminConnectionInfoService.InvokeGetPrivateProfileString("database", "SecuritySchemaPassword"));
            // A missing key gives a count of 0 and an empty string, not null.
            Assert.Equal(new KeyValuePair<int, string>(0, ""), AdminConnectionInfoService.InvokeGetPrivateProfileString("database", "NoSuchKey"));
        }

        /// <summary>
        /// Because the method is static, no instance has to cross into the other domain.
        /// </summary>
        private static void ReadFoundValue()
        {
            AppDomain.CurrentDomain.SetData("value", IniConfigurationHandler.ConfigurationHandler.GetValue("FOUND", "WHERE"));
        }

        [Fact]
        public void ValuesAreReadUpperCasedButTheSchemaPasswordAndCommentsAreSkipped()
        {
            // Section and key names match in any case, and values are upper-cased on read, except
            // SecuritySchemaPassword in DATABASE, which keeps its case.
            Assert.Equal("HELLO WORLD", Handler.GetValue("Handler", "Greeting"));
            Assert.Equal("A=B", Handler.GetValue("HANDLER", "URL"));
            Assert.Equal("MixedCase1", Handler.GetValue("DATABASE", "SecuritySchemaPassword"));
            // Keys are listed upper-cased in file order, and lines skipped as comments add none.
            Assert.Equal(new[] { "GREETING", "URL" }, Handler.GetKeys("HANDLER"));
            Assert.Equal(new[] { "DBMS", "DBPARM" }, Handler.GetKeys("ODBCPROFILE"));
        }

        [Fact]
        public void CategoriesAreAddedRenamedAndDeletedWithTheHandlersRefusals()
        {
            // Names are stored upper-cased, so a second add that differs only in case is refused.
            Assert.True(Handler.AddCategory("t_cat"));
            Assert.False(Handler.AddCategory("T_CAT"));
            // Names containing an equals sign or square brackets are refused, and so is a rename
            // to such a name.
            Assert.False(Handler.AddCategory("a=b"));
            Assert.False(Handler.AddCategory("[x]"));
            Assert.False(Handler.RenameCategory("T_CAT", "b]"));
            Assert.False(Handler.RenameCategory("NO_SUCH", "T_OTHER"));
            // A rename accepts lower-case names, and afterwards the old name is no longer listed.
            Assert.True(Handler.RenameCategory("t_cat", "t_cat2"));
            Assert.DoesNotContain("T_CAT", Handler.GetCategories());
            Assert.True(Handler.DeleteCategory("T_CAT2"));
            Assert.False(Handler.DeleteCategory("T_CAT2"));
        }

        [Fact]
        public void KeysAreAddedModifiedRenamedAndDeletedWithTheHandlersRefusals()
        {
            // The category is made here and deleted at the end, so the shared handler finishes as
            // it started.
            Handler.AddCategory("T_KEYS");

            Assert.True(Handler.AddValue("t_keys", "name", "value"));
            Assert.False(Handler.AddValue("T_KEYS", "NAME", "other"));
            // Key names containing ; or # are refused, and so is adding to a category that does
            // not exist.
            Assert.False(Handler.AddValue("T_KEYS", "a;b", "v"));
            Assert.False(Handler.AddValue("NO_SUCH", "K", "v"));
            // Setting a key to an empty value is refused.
            Assert.False(Handler.ModifyValue("T_KEYS", "NAME", ""));
            Assert.True(Handler.ModifyValue("T_KEYS", "name", "changed"));
            Assert.True(Handler.AddValue("T_KEYS", "TAKEN", "kept"));
            // Renaming onto an existing key is refused, and the next assert shows both values
            // unchanged.
            Assert.False(Handler.RenameKey("T_KEYS", "NAME", "taken"));
            Assert.Equal(new[] { "CHANGED", "KEPT" }, new[] { Handler.GetValue("T_KEYS", "NAME"), Handler.GetValue("T_KEYS", "TAKEN") });
            Assert.False(Handler.RenameKey("T_KEYS", "NAME", "b#c"));
            Assert.True(Handler.RenameKey("T_KEYS", "NAME", "RENAMED"));
            Assert.Equal("CHANGED", Handler.GetValue("T_KEYS", "RENAMED"));
            Assert.True(Handler.DeleteValue("T_KEYS", "RENAMED"));
            Assert.False(Handler.DeleteValue("T_KEYS", "RENAMED"));
            // Once the key is deleted, reading it gives null.
            Assert.Null(Handler.GetValue("T_KEYS", "RENAMED"));

            Handler.DeleteCategory("T_KEYS");
        }

        [Fact]
        public void LookupsByIndexGiveNullOutOfRange()
        {
            int handler = Array.IndexOf(Handler.GetCategories(), "HANDLER");

            Assert.Equal("HANDLER", Handler.GetCategoryName(handler));
            Assert.Equal("URL", Handler.GetKeyName(handler, 1));
            // An index below zero or equal to the count gives null rather than throwing; HANDLER
            // has two keys, so index 2 is one past the end.
            Assert.Null(Handler.GetCategoryName(-1));
            Assert.Null(Handler.GetCategoryName(Handler.GetCategories().Length));
            Assert.Null(Handler.GetValue(handler, 2));
            Assert.Null(Handler.GetKeyName(handler, -1));
            Assert.Equal(new[] { "GREETING", "URL" }, Handler.GetKeys("handler"));
        }

        [Fact]
        public void WriteIniWritesTheCommentAndWhatIsReadAgain()
        {
            // WriteIni overwrites the file every other test reads, so its text is saved here and
            // written back in finally.
            string original = File.ReadAllText("intools.ini");
            try
            {
                // The comment is written as a # line followed by a blank line, then sections with
                // CRLF endings and keys as KEY=VALUE.
                Assert.True(Handler.WriteIni("written by a test"));
                string written = File.ReadAllText("intools.ini");

                Assert.StartsWith("# written by a test\r\n\r\n[DATABASE]\r\n", written);
                Assert.Contains("\r\n[HANDLER]\r\nGREETING=HELLO WORLD\r\nURL=A=B\r\n", written);
                Assert.Contains("\r\nSECURITYSCHEMAPASSWORD=MixedCase1\r\n", written);
                // Reading the rewritten file through kernel32 shows it still parses: URL gives
                // A=B, which is 3 characters.
                Assert.Equal(new KeyValuePair<int, string>(3, "A=B"), AdminConnectionInfoService.InvokeGetPrivateProfileString("Handler", "Url"));
            }
            finally
            {
                File.WriteAllText("intools.ini", original);
            }
        }
    }
}
