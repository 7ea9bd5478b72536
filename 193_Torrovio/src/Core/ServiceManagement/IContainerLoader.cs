using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.ServiceManagement
{
    public interface IContainerLoader
    {
        void LoadContainerServices(IDIContainer container, SupportedContainers supportedContainers);
        void LoadContainerServices(IDIContainer container, string assemblyName, SupportedContainers supportedContainers);
        void LoadContainerServices(IDIContainer container, ServiceLibrary library, SupportedContainers supportedContainers);
        void LoadContainerServices(IDIContainer container, SupportedContainers supportedContainers, IDIContainer promoteFromContainer);
        void PrimeContainerServices(IDIContainer container, IEnumerable<Type> types, SupportedContainers supportedContainers);
        void InitializeContainerServices(IDIContainer container, IEnumerable<Type> types);
        void Dispose();
    }
}
