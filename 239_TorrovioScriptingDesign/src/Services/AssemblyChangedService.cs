/*
 * Before telling subscribers that one script assembly replaced another, marks the old assembly as
 * disabled in the shared disabled-assembly registry, so any AssemblyChanged handler already sees
 * it as disabled.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Scripting.Design.Services
{
    [Service(typeof(IAssemblyChangedService), ServiceType.Public)]
    public class AssemblyChangedService : IAssemblyChangedService
    {
        private readonly IDisabledAssemblyService mDisabledAssemblyService;

        public AssemblyChangedService(IDisabledAssemblyService disabledAssemblyService)
        {
            mDisabledAssemblyService = disabledAssemblyService;
        }

        public event EventHandler<AssemblyChangedEventArgs> AssemblyChanged;

        public void OnAssemblyChanged(IAssembly oldAssembly, IAssembly newAssembly)
        {
            // Only the old assembly is required; newAssembly is not checked and passes through to
            // the event arguments as given.
            if (oldAssembly == null)
            {
                throw new ArgumentNullException(nameof(oldAssembly));
            }

            mDisabledAssemblyService.Disable(oldAssembly.Assembly);

            AssemblyChanged?.Invoke(this, new AssemblyChangedEventArgs(oldAssembly, newAssembly));
        }
    }
}
