/*
 * Builds the administrative ConnectionInfo from the DATABASE section of the INI configuration, or
 * from another named section. GetAdminConnectionInfo reads the DBMS, database, server and
 * credentials through GetProfileString. When DBMS is ODBC, it takes them from the DBParm string
 * instead. When no login is configured, GetEncryptedAdminUserAndPassword connects through
 * SqlExecuter.Instance with a fixed account for each DBMS and reads the real credentials from the
 * intools_login table. That step leaves the shared SqlExecuter connected as a side effect.
 */
using Melradex.DataModel.EntitiesFramework;
using Melradex.DataModel.EntitiesFramework.Core;
using static Melradex.Shared.Configuration.Core.IniConfigurationHandler;
using Melradex.Shared.DataConnection;
using Melradex.Shared.DataConnection.Encryption;
using Melradex.Shared.MelradexException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Melradex.Shared.Configuration.Core {
    public static class AdminConnectionInfoService {
        private const string DATABASE_SECTION = "DATABASE";

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Any failure, such as a malformed DBParm or an unsupported DBMS, is rethrown as
        /// MelradexBaseException with the original message and inner exception.
        /// </summary>
        public static ConnectionInfo GetAdminConnectionInfo(string profile = DATABASE_SECTION) {
            try {
                var dbname = GetProfileString(profile, "Database", "");
                var dbms = GetProfileString(profile, "DBMS", "");
                var server = "";
                string login = "";
                string password = "";

                if (dbms.ToUpper() != "ODBC") {
                    server = GetProfileString(profile, "ServerName", "");
                    login = GetProfileString(profile, "LogId", "");
                    password = GetProfileString(profile, "LogPassword", "");
                } else {
                    // example: DBPARM='Connect=""DSN=melradex_profile;UID=melradex_login;PWD=<password>""'
                    dbname = GetProfileString(profile, "DBParm", "");
                    // Keeps the text between the first pair of single quotes, so
                    // DBParm='Connect=""DSN=a;UID=b""' becomes Connect=""DSN=a;UID=b"". With no
                    // quote, IndexOf gives -1, the first Substring keeps the whole string and the
                    // second throws.
                    dbname = dbname.Substring(dbname.IndexOf("'", 0) + 1);
                    dbname = dbname.Substring(0, dbname.IndexOf("'"));
                    // Matches DSN without regard to case via ToUpper, then skips past the "=". The
                    // value runs to the next ";" or to the end, so DSN=a;UID=b gives "a".
                    server = dbname.Substring(dbname.ToUpper().IndexOf("DSN", 0) + 3);
                    server = server.Substring(server.IndexOf("=", 0) + 1);
                    if (server.Contains(";"))
                        server = server.Substring(0, server.IndexOf(";", 0));

                    login = dbname.Substring(dbname.ToUpper().IndexOf("UID", 0) + 3);
                    login = login.Substring(login.IndexOf("=", 0) + 1);
                    if(login.Contains(";"))
                        login = login.Substring(0, login.IndexOf(";", 0));

                    password = dbname.Substring(dbname.ToUpper().IndexOf("PWD", 0) + 3);
                    password = password.Substring(password.IndexOf("=", 0) + 1);
                    if(password.Contains(";"))
                        password = password.Substring(0, password.IndexOf(";", 0));

                    // For ODBC the DSN name serves as both server and database name.
                    dbname = server;
                }

                var dbType = ConnectionInfo.ConvertDbmsStringToType(dbms);

                // Returns the configured login and password unchanged when a login is present;
                // otherwise it returns credentials read from the database.
                var keyValue = GetEncryptedAdminUserAndPassword(login, password, dbType, server, dbname);

                return new ConnectionInfo(ApplicationName.Melradex, dbType, server, dbname, keyValue.Key, keyValue.Value, "", "", "", "", "", "");
            } catch (Exception e) {
                throw new MelradexBaseException(e.Message, e);
            }
        }

        public static KeyValuePair<int, string> InvokeGetPrivateProfileString(string appName, string keyName) {
            // The buffer and nSize must agree; longer values are truncated to 1023 characters plus
            // the terminator. An encrypted SecuritySchemaPassword (Base64 of a DPAPI blob) runs
            // past 255 characters.
            var sb = new StringBuilder(1024);//max length

            // The INI path is resolved against the process's current directory, so changing
            // Environment.CurrentDirectory changes which file is read.
            var iniFileName = string.Format("{0}\\{1}", System.Environment.CurrentDirectory, ConfigurationHandler.IniFilePath);
            // retval is the count of characters copied, without the terminator. A result of 0
            // means the key is absent or empty, and the caller relies on that.
            var retval = GetPrivateProfileString(appName, keyName, string.Empty, sb, 1024, iniFileName);
            return new KeyValuePair<int, string>(retval, sb.ToString());
        }

        private static string GetProfileString(string section, string key, string defaultValue) {
            // Section and key are upper-cased and trimmed, so "database" and " Database " find the
            // same entry. A null or empty value becomes defaultValue.
            section = section.ToUpper().Trim();
            key = key.ToUpper().Trim();
            var value = ConfigurationHandler.GetValue(section, key);
            if (string.IsNullOrEmpty(value))
                value = defaultValue;
            return value;
        }

        private static KeyValuePair<string, string> GetEncryptedAdminUserAndPassword(string login, string password, DatabaseType databaseType, string server, string database) {
            if(string.IsNullOrEmpty(login)) {
                string user;
                var userPassword = string.Empty;
                // This value is read straight from the INI file through the Win32 call rather than
                // through ConfigurationHandler.GetValue, which keeps long encrypted values intact
                // up to 1023 characters.
                var storedPassword = InvokeGetPrivateProfileString("database", "SecuritySchemaPassword");
                if (storedPassword.Key != 0)
                    userPassword = storedPassword.Value;

                if (databaseType == DatabaseType.MsSql) {
                    user = "melradex_login";
                    // Uses the built-in password when nothing is stored or when the stored value
                    // is the literal marker string.
                    if (string.IsNullOrEmpty(userPassword) || userPassword.Equals("MELRADEX_LOGIN_PWD"))
                        userPassword = "<melradex-login-password>";

                } else if(databaseType == DatabaseType.MySql) {
                    user = "intools_login";
                    if (string.IsNullOrEmpty(userPassword) || userPassword.Equals("INTOOLS_LOGIN"))
                        userPassword = "<intools-login-password>";
                } else
                    throw new ArgumentException("Not supporting encrypted passwords in watcom");

                // Values longer than 30 characters are taken as encrypted and passed through
                // Encryptor.Decrypt; shorter ones are used as plain text.
                if (userPassword.Length > 30)
                    userPassword = Encryptor.Decrypt(userPassword);

                var cnxInfo = new ConnectionInfo(ApplicationName.Melradex, databaseType, server, database, user, userPassword, "", "", "", "", "", "");
                // This connects the shared singleton, so later users of SqlExecuter.Instance
                // inherit this connection.
                SqlExecuter.Instance.SetConnectionInfoAndConnect(cnxInfo);

                if (!SqlExecuter.Instance.Connected) {
                    throw new MelradexRuntimeException("Cannot connect to database.Please verify connection parameters into intools.ini file.");
                }

                // The fixed account only opens the connection; the first intools_login row
                // supplies the credentials that are returned.
                using (var query = OrmCommandQueryHelper.From(new OrmExecuter().Session, x => x.intools_login)
                    .Select(x => x.login_name, x => x.login_pass)) {
                    var row = query.First();
                    if (row == null)
                        throw new MelradexRuntimeException("Security problem in the table 'intools_login'.Please contact the System Administrator.");
                    user = row.login_name;
                    userPassword = row.login_pass;
                }
                return new KeyValuePair<string, string>(user, userPassword);
            }
            return new KeyValuePair<string, string>(login, password);
        }
    }
}
