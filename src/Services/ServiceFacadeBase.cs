using System;
using System.Linq;
using System.Reflection;

namespace Melradex.Services
{
    /// <summary>
    /// Base of the service facades: each public static method marked with
    /// ServiceFacadeMethodAttribute is a service, called by the name the attribute gives.
    /// </summary>
    public abstract class ServiceFacadeBase
    {
        /// <summary>
        /// Calls the facade's service of that name; an unknown name throws
        /// InvalidOperationException, and the service's own exceptions reach the caller as thrown.
        /// </summary>
        public object CallService(string serviceName, ServiceEventArgs args)
        {
            MethodInfo method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.GetCustomAttributes<ServiceFacadeMethodAttribute>().Any(a => a.Name == serviceName));
            var service = (Func<ServiceEventArgs, object>)Delegate.CreateDelegate(typeof(Func<ServiceEventArgs, object>), method);
            return service(args);
        }
    }
}
