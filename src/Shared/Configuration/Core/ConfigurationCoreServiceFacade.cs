using System;
using Melradex.Services;

namespace Melradex.Shared.Configuration.Core
{
    /// <summary>
    /// Provide Services for all Configuration related features for system 
    /// and end user such as rule manager etc.
    /// </summary>
    public class ConfigurationCoreServiceFacade : ServiceFacadeBase
    {
        [ServiceFacadeMethod("GetAdminConnectionInfo")]
        public static object GetAdminConnectionInfo(ServiceEventArgs args)
        {
            // With no arguments the connection info is asked for under the name "DATABASE";
            // otherwise the first argument names it.
            if (args.Count <= 0)
            {
                return AdminConnectionInfoService.GetAdminConnectionInfo("DATABASE");
            }
            else
            {
                return AdminConnectionInfoService.GetAdminConnectionInfo(Convert.ToString(args[0]));
            }
        }

        [ServiceFacadeMethod("GetIniValueByName")]
        public static object GetIniValue(ServiceEventArgs args)
        {
            // Both arguments must be present; the handler upper-cases the section and key, so
            // lookup ignores the caller's case.
            string sectionName = Convert.ToString(args[0]);
            string key         = Convert.ToString(args[1]);

            return IniConfigurationHandler.ConfigurationHandler.GetValue(sectionName, key);
        }

        [ServiceFacadeMethod("GetIniValueByIndex")]
        public static object GetIniValueByIndex(ServiceEventArgs args)
        {
            // Indexes follow the sorted order of sections and keys, not the order in the file;
            // out-of-range values give null.
            int sectionIndex = Convert.ToInt32(args[0]);
            int keyIndex     = Convert.ToInt32(args[1]);

            return IniConfigurationHandler.ConfigurationHandler.GetValue(sectionIndex, keyIndex);
        }

        [ServiceFacadeMethod("GetIniCategoryKeys")]
        public static object GetIniCategoryKeys(ServiceEventArgs args)
        {
            // The section name is upper-cased like the other lookups; an unknown section yields an
            // empty array.
            string sectionName = Convert.ToString(args[0]);
            return IniConfigurationHandler.ConfigurationHandler.GetKeys(sectionName);
        }
        
    }
}
