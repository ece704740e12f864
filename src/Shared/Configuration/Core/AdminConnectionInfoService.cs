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

        public static ConnectionInfo GetAdminConnectionInfo(string profile = DATABASE_SECTION) {
            try {
                var dbname = GetProfileString(profile, "Database", "");
                var dbms = GetProfileString(profile, "DBMS", "");
                var serveur = "";
                string u = "";
                string p = "";

                if (dbms.ToUpper() != "ODBC") {
                    serveur = GetProfileString(profile, "ServerName", "");
                    u = GetProfileString(profile, "LogId", "");
                    p = GetProfileString(profile, "LogPassword", "");
                } else {
                    //exemple : DBPARM='Connect=""DSN=melradex_profile;UID=melradex_login;PWD=<password>""'
                    dbname = GetProfileString(profile, "DBParm", "");
                    // DBParm is expected to hold the connect string between single quotes; with no
                    // quote IndexOf returns -1, the +1 makes it 0 and the next Substring throws,
                    // which the catch rewraps.
                    dbname = dbname.Substring(dbname.IndexOf("'", 0) + 1);
                    dbname = dbname.Substring(0, dbname.IndexOf("'"));
                    // The value after "DSN" is taken up to the next ';' and then reused as the
                    // database name, so an ODBC profile has the same server and database.
                    serveur = dbname.Substring(dbname.ToUpper().IndexOf("DSN", 0) + 3);
                    serveur = serveur.Substring(serveur.IndexOf("=", 0) + 1);
                    if (serveur.Contains(";"))
                        serveur = serveur.Substring(0, serveur.IndexOf(";", 0));

                    // Key lookups are case-insensitive, but each one matches the first occurrence
                    // anywhere in the string, so a DSN value that contains "UID" or "PWD" would
                    // shift these reads.
                    u = dbname.Substring(dbname.ToUpper().IndexOf("UID", 0) + 3);
                    u = u.Substring(u.IndexOf("=", 0) + 1);
                    if(u.Contains(";"))
                        u = u.Substring(0, u.IndexOf(";", 0));

                    p = dbname.Substring(dbname.ToUpper().IndexOf("PWD", 0) + 3);
                    p = p.Substring(p.IndexOf("=", 0) + 1);
                    if(p.Contains(";"))
                        p = p.Substring(0, p.IndexOf(";", 0));

                    dbname = serveur;
                }

                var dbType = ConnectionInfo.ConvertDbmsStringToType(dbms);

                var keyValue = GetEncryptedAdminUserAndPassword(u, p, dbType, serveur, dbname);

                var cnxInfo = new ConnectionInfo(ApplicationName.Melradex, dbType, serveur, dbname, keyValue.Key, keyValue.Value, "", "", "", "", "", "");
                return cnxInfo;
            } catch (Exception e) {
                throw new MelradexBaseException(e.Message, e);
            }
        }

        public static KeyValuePair<int, string> InvokeGetPrivateProfileString(string appName, string keyName) {
            // The buffer and nSize must agree; longer values are truncated to 1023 characters plus
            // the terminator. An encrypted SecuritySchemaPassword (Base64 of a DPAPI blob) runs
            // past 255 characters.
            var sb = new StringBuilder(1024);//max length

            // The ini path is resolved against the current working directory, not the executable's
            // folder.
            var iniFileName = string.Format("{0}\\{1}", System.Environment.CurrentDirectory, ConfigurationHandler.IniFilePath);
            var retval = GetPrivateProfileString(appName, keyName, string.Empty, sb, 1024, iniFileName);
            return new KeyValuePair<int, string>(retval, sb.ToString());
        }

        private static string GetProfileString(string section, string key, string defaultValue) {
            // Section and key are normalized to upper case and trimmed before lookup; an empty
            // stored value yields the default.
            section = section.ToUpper().Trim();
            key = key.ToUpper().Trim();
            var valeur = ConfigurationHandler.GetValue(section, key);
            if (string.IsNullOrEmpty(valeur))
                valeur = defaultValue;
            return valeur;
        }

        private static KeyValuePair<string, string> GetEncryptedAdminUserAndPassword(string login, string password, DatabaseType databaseType, string server, string database) {
            // Only when no login is configured are the administrator credentials fetched from the
            // database; otherwise the given pair is returned unchanged.
            if(string.IsNullOrEmpty(login)) {
                string u;
                var p = string.Empty;
                var ret = InvokeGetPrivateProfileString("database", "SecuritySchemaPassword");
                // A return of 0 means no characters were copied, so an absent key leaves the
                // password empty and the built-in default applies below.
                if (ret.Key != 0)
                    p = ret.Value;

                if (databaseType == DatabaseType.MsSql) {
                    u = "melradex_login";
                    // An empty password or the placeholder value falls back to the built-in schema
                    // password.
                    if (string.IsNullOrEmpty(p) || p.Equals("MELRADEX_LOGIN_PWD"))
                        p = "<melradex-login-password>";

                } else if(databaseType == DatabaseType.MySql) {
                    u = "intools_login";
                    if (string.IsNullOrEmpty(p) || p.Equals("INTOOLS_LOGIN"))
                        p = "<intools-login-password>";
                } else
                    throw new ArgumentException("Not supporting encrypted passwords in watcom");

                // A stored value longer than 30 characters is treated as encrypted and decrypted;
                // shorter values are used as plain text.
                if (p.Length > 30)
                    p = Encryptor.Decrypt(p);

                var cnxInfo = new ConnectionInfo(ApplicationName.Melradex, databaseType, server, database, u, p, "", "", "", "", "", "");
                // Connects with the schema account only to read the login table; the returned
                // pair, not this connection info, is what the caller builds its connection from.
                SqlExecuter.Instance.SetConnectionInfoAndConnect(cnxInfo);

                if (!SqlExecuter.Instance.Connected) {
                    throw new MelradexRuntimeException("Cannot connect to database.Please verify connection parameters into intools.ini file.");
                }

                using (var o = OrmCommandQueryHelper.From(new OrmExecuter().Session, x => x.@intools_login)
                    .Select(x => x.login_name, x => x.login_pass)) {
                    // Only the first row of the login table is used.
                    var v = o.First();
                    if (v == null)
                        throw new MelradexRuntimeException("Security problem in the table 'intools_login'.Please contact the System Administrator.");
                    u = v.login_name;
                    p = v.login_pass;
                }
                return new KeyValuePair<string, string>(u, p);
            }
            return new KeyValuePair<string, string>(login, password);
        }
    }
}
