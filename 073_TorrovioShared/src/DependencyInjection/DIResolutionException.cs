using System;

namespace Torrovio.Shared.DependencyInjection
{
    /// <summary>
    /// Thrown by <see cref="DIContainer"/> when a service cannot be resolved: nothing is registered for it, no
    /// constructor of its implementation can be satisfied, or its dependencies form a cycle.
    /// </summary>
    [Serializable]
    public class DIResolutionException : Exception
    {
        public DIResolutionException(Type serviceType, string message)
            : base(message)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; private set; }
    }
}
