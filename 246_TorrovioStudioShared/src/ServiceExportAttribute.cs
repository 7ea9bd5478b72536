using System;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Says whether plugin discovery exports a service contract; a contract without it is exported.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false)]
    public class ServiceExportAttribute : Attribute
    {
        public ServiceExportAttribute(bool exportable)
        {
            Exportable = exportable;
        }

        public bool Exportable { get; }
    }
}
