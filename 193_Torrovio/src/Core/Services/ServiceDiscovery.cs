/*
 * Finds, in one named assembly, the interfaces that concrete classes implement and that extend
 * given base interfaces. It resolves one instance per such interface from the dependency provider.
 * The generic overload and the unfiltered overload both pass to the filtered overload. That
 * overload validates its arguments, loads the assembly through IAssemblyLoaderService, accepts
 * partially loadable assemblies, collects the distinct matching interface types and maps them to
 * instances. Instances are resolved only as the sequence is enumerated, and again on each
 * enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of IServiceDiscovery which finds services implementing given interfaces.
    /// </summary>
    [Service(typeof(IServiceDiscovery), ServiceType.Singleton, SupportedContainers.Anywhere)]
    public class ServiceDiscovery : IServiceDiscovery
    {
        #region Fields
        private readonly IDIProvider mDIProvider;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;
        #endregion

        #region Ctors
        /// <summary>
        /// Initializes a new instance of ServiceDiscovery class.
        /// </summary>
        /// <param name="diProvider">Dependency injection controller.</param>
        /// <param name="assemblyLoaderService">Assembly loader service</param>
        public ServiceDiscovery(IDIProvider diProvider, IAssemblyLoaderService assemblyLoaderService)
        {
            mDIProvider = diProvider;
            mAssemblyLoaderService = assemblyLoaderService;
        }
        #endregion

        #region IServiceDiscovery Members
        /// <summary>
        /// The service method looks for services that are registered with the dependency 
        /// injection controller. This method searches for any classes that implement a 
        /// specific interface. 
        /// </summary>
        /// <typeparam name="T">interface which the classes used to implement, except one level less restruct.</typeparam>
        /// <param name="assemblyName">Specifies the assembly name where you are check the implemented interfaces. <b><note type="caution">Cannot be null.</note></b></param>
        /// <param name="descendants">indicates if it allows the derived implementation of interfaces. The default value is true.</param>
        public IEnumerable<T> GetServices<T>(string assemblyName, bool descendants = true)
        {
            // Wraps T in a one-element array; Cast<T> throws InvalidCastException during
            // enumeration if a resolved instance does not implement T.
            var serviceObjs = GetServices(assemblyName, descendants, new[] { typeof(T) });
            return serviceObjs.Cast<T>();
        }

        /// <summary>
        /// The service method looks for services that are registered with the dependency injection controller. 
        /// </summary>
        /// <param name="assemblyName">Specifies the assembly name where you are check the implemented interfaces. <b><note type="caution">Cannot be null.</note></b></param>
        /// <param name="descendants">indicates if it allows the derived implementation of interfaces. The default value is true.</param>
        /// <param name="baseInterfaceTypes">Specifies the list of the RaltaRix base types that the required type must implement.
        /// <para></para><para>For example: you have a type which is defined as following:</para>
        /// <para></para><b> class MyBuilder1:IPageBuilder</b>
        /// <para></para><para>When using this method to search for implementation of <b>IPageBuilder</b></para>
        /// <para></para><b> this service returns implementations of <b>IActionClientBuilder</b> too</b>
        /// <para></para><para>Calling GetServices&lt;IActionClientBuilder&gt;() and GetServices&lt;IPageBuilder&gt;() </para>
        /// will not contain 2 instances of MyBuilder1.
        /// </param>
        public IEnumerable GetServices(string assemblyName, bool descendants, IEnumerable<Type> baseInterfaceTypes)
        {
            // Uses a filter that accepts everything, so every matching interface is resolved.
            return GetServices(assemblyName, descendants, baseInterfaceTypes, t => true);
        }


        /// <summary>
        /// The service method looks for services that are registered with the dependency injection controller. 
        /// </summary>
        /// <param name="assemblyName">Specifies the assembly name where you are check the implemented interfaces. <b><note type="caution">Cannot be null.</note></b></param>
        /// <param name="descendants">indicates if it allows the derived implementation of interfaces. The default value is true.</param>
        /// <param name="baseInterfaceTypes">Specifies the list of the RaltaRix base types that the required type must implement.
        /// <para></para><para>For example: you have a type which is defined as following:</para>
        /// <para></para><b> class MyBuilder1:IPageBuilder</b>
        /// <para></para><para>When using this method to search for implementation of <b>IPageBuilder</b></para>
        /// <para></para><b> this service returns implementations of <b>IActionClientBuilder</b> too</b>
        /// <para></para><para>Calling GetServices&lt;IActionClientBuilder&gt;() and GetServices&lt;IPageBuilder&gt;() </para>
        /// will not contain 2 instances of MyBuilder1.
        /// </param>
        /// <param name="func">Filters the output services based on the criteria given.</param>
        public IEnumerable GetServices(string assemblyName, bool descendants,
                                       IEnumerable<Type> baseInterfaceTypes, Func<Type, bool> func)
        {
            // Validation runs at call time, before any enumeration: the assembly name must be
            // non-empty, there must be at least one base type, all base types must be interfaces,
            // and a filter must be given.
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if ((baseInterfaceTypes == null) || !baseInterfaceTypes.Any())
            {
                throw new ArgumentNullException("baseInterfaceTypes");
            }

            if (baseInterfaceTypes.Any(t => !t.IsInterface))
            {
                throw new ArgumentException("Must be interface type", "baseInterfaceTypes");
            }

            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            // Holds interface types, not classes, so two classes implementing the same derived
            // interface yield a single entry.
            var types = new List<Type>();
            var assembly = mAssemblyLoaderService.LoadByName(assemblyName);

            IEnumerable<Type> assemblyTypes;
            try
            {
                assemblyTypes = assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // the types that load: the library also holds WPF types, which a runtime without WPF (Mono) cannot load
                assemblyTypes = e.Types.Where(t => t != null);
            }
            foreach (var type in assemblyTypes)
            {
                // Only concrete classes count; interfaces, structs and abstract classes are
                // skipped.
                if (!type.IsClass || type.IsAbstract)
                {
                    continue;
                }
                var theirInterfaces = type.GetInterfaces();
                if (theirInterfaces == null)
                {
                    continue;
                }
                Type foundInterface = null;
                foreach (var theirInterface in theirInterfaces)
                {
                    // With descendants true, a class's direct use of a base interface is ignored
                    // and only interfaces extending it are accepted; with false the base interface
                    // matches too.
                    if (descendants
                        && baseInterfaceTypes.Contains(theirInterface))
                    {
                        continue;
                    }
                    foreach (var baseOfInterest in baseInterfaceTypes)
                    {
                        // IsAssignableFrom is true when theirInterface equals or extends
                        // baseOfInterest. The break leaves only the inner loop, so when several of
                        // the class's interfaces match, the last one in GetInterfaces order is
                        // kept.
                        if (baseOfInterest.IsAssignableFrom(theirInterface))
                        {
                            foundInterface = theirInterface;
                            break;
                        }
                    }
                }
                // Example: with base IBase, IDerived : IBase and class A : IDerived, A's
                // interfaces are IDerived and IBase. With descendants true, IBase is skipped and
                // IDerived is recorded, giving one entry resolved as IDerived. With descendants
                // false both match, and whichever comes last is recorded.
                if ((foundInterface != null)
                    && !types.Contains(foundInterface)
                    && func(foundInterface))
                {
                    types.Add(foundInterface);
                }
            }
            // Each interface type is resolved through the provider, so the instance is whatever
            // the container supplies for that interface, not necessarily the scanned class.
            return types.Select(s => mDIProvider.GetInstance(s));
        }
        #endregion
    }
}
