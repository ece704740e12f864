using System;

namespace Melradex.Services
{
    /// <summary>
    /// Gives a facade's static method the service name it is called by.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServiceFacadeMethodAttribute : Attribute
    {
        public ServiceFacadeMethodAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
