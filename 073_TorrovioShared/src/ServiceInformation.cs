/*
 * Pairs a registered service type with its implementing type, the form in which
 * IDIProvider.GetRegisteredServices lists entries.
 */
using System;

namespace Torrovio.Shared
{
    public class ServiceInformation
    {
        public ServiceInformation(Type serviceType, Type implementingType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            ServiceType = serviceType;
            // Only serviceType is checked, so implementingType may be null.
            ImplementingType = implementingType;
        }

        public Type ServiceType { get; private set; }
        public Type ImplementingType { get; private set; }
    }
}
