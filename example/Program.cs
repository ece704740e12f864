using System;
using Melradex.Services;
using Melradex.Shared.Configuration.Core;
using Melradex.Shared.DataConnection;

namespace Melradex.Example
{
    /// <summary>
    /// Reads intools.ini of the current folder through ConfigurationCoreServiceFacade, called by
    /// service name: the keys of each section named on the command line (DATABASE by default) and
    /// the admin connection.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var facade = new ConfigurationCoreServiceFacade();
            string[] sections = args.Length > 0 ? args : new[] { "DATABASE" };

            foreach (string section in sections)
            {
                Console.WriteLine("[{0}]", section);
                foreach (string key in (string[])facade.CallService("GetIniCategoryKeys", new ServiceEventArgs(section.ToUpper())))
                {
                    Console.WriteLine(key);
                }
            }

            var connection = (ConnectionInfo)facade.CallService("GetAdminConnectionInfo", new ServiceEventArgs());
            Console.WriteLine("Admin connection: server {0}, database {1}, login {2}", connection.Server, connection.Database, connection.Login);
        }
    }
}
