/*
 * Registers services and UI types from assemblies as the AppDomain loads them, once Start has
 * hooked the AssemblyLoad event, and it can also register services from one given assembly
 * filtered by namespace. Each loaded assembly goes first through service registration, where
 * classes marked with ServiceAttribute are added to the container as singletons or transients. It
 * then goes through UI registration, where view model and window classes are added as transients.
 * Services that need startup initialization are collected during registration and initialized only
 * after the whole assembly has been added. Any failure in the load handler ends the process.
 */
using Torrovio.Core.Shared;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using IStartupInitialization = Torrovio.RaltaRix.IStartupInitialization;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.Common.Services
{
    /// <summary>
    /// A service that sets up services and ui from assemblies loaded in AppDomain.CurrentDomain.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IAssemblyLoadedService))]
    [ExcludeFromCodeCoverage]
    public class AssemblyLoadedService : IAssemblyLoadedService
    {
        /// <summary>
        /// Every registration step writes into this one container, so all loaded assemblies share
        /// it.
        /// </summary>
        private readonly IDIContainer mDiContainer;

        public AssemblyLoadedService(IDIContainer diContainer)
        {
            mDiContainer = diContainer;
        }

        /// <summary>
        /// Start the service watching for AppDomain.CurrentDomain.AssemblyLoad events.
        /// </summary>
        public void Start()
        {
            // Only assemblies loaded after this call raise the event; assemblies already in the
            // AppDomain are not scanned here.
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
        }

        /// <summary>
        /// Runs the service pass only, with no UI pass, and keeps only types whose namespace is
        /// namespaceName or nested under it.
        /// </summary>
        public void LoadServices(Assembly assembly, string namespaceName)
        {
            LoadServicesFromAssembly(assembly, namespaceName);
        }

        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs e)
        {
            // Any exception from either pass is fatal: a message box is shown when a user is
            // present, and then the process is killed.
            try
            {
                Assembly assembly = e.LoadedAssembly;

                LoadServicesFromAssembly(assembly);

                LoadUiFromAssembly(assembly);
            }
            catch (Exception exc)
            {
                // UserInteractive is false for services and other non-interactive sessions, where
                // a message box could not be answered.
                if (Environment.UserInteractive)
                {
                    ShowFatalMessage(exc);
                }
                Process.GetCurrentProcess().Kill();
            }
        }

        // A method of its own: where WPF is missing (Mono) it is this one, not the handler, that cannot be compiled
        private static void ShowFatalMessage(Exception exc)
        {
            // The call is modal, so the Kill that follows waits until the user closes the box.
            MessageBox.Show($"{nameof(OnAssemblyLoad)}: Application will exit due to: {exc}", "Fatal Application Exception", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        private void LoadServicesFromAssembly(Assembly assembly, string namespaceName = null)
        {
            IEnumerable<Type> assemblyTypes;

            try
            {
                // The namespace test appends a dot to both sides so that only whole segments
                // match. With namespaceName "A.B", namespace "A.B.C" becomes "A.B.C.", which
                // starts with "A.B." and passes, while "A.BX" becomes "A.BX." and fails. A null
                // namespaceName keeps every class that has the attribute.
                assemblyTypes = LoadableTypes.Get(assembly, true).Where(t => t.IsClass && !t.IsAbstract && (namespaceName == null || (t.Namespace + ".").StartsWith(namespaceName + ".")) && t.GetCustomAttributes<ServiceAttribute>(false).Any());
            }
            catch (NotSupportedException exc)
            {
                // Only this message is treated as harmless; every other NotSupportedException is
                // rethrown to the load handler.
                if (exc.Message.Contains(@"not supported in a dynamic assembly"))
                {
                    // This is an in-memory generated assembly, so no types will be exported
                    return;
                }

                throw;
            }

            // Holds the interface types whose implementations need Initialize, in the order they
            // will be initialized.
            List<Type> startupTypes = new List<Type>();

            // Process services
            foreach (Type type in assemblyTypes)
            {
                foreach (ServiceAttribute serviceAttribute in type.GetCustomAttributes<ServiceAttribute>(false))
                {
                    Type interfaceType = serviceAttribute.InterfaceType;
                    Type serviceType = GetGenericServiceType(interfaceType, type);

                    // The check uses the implementation type, so a class registered by an earlier
                    // load is neither added again nor queued for initialization.
                    if (mDiContainer.IsAdded(serviceType))
                    {
                        // Already added
                        continue;
                    }

                    switch (serviceAttribute.ServiceType)
                    {
                        default: // Singleton, and the kinds the diagnostics services are named by (Main, Utility, ServiceRequiresExclusiveUI)
                            mDiContainer.AddSingleton(interfaceType, serviceType);
                            break;
                        case ServiceType.Transient:
                            mDiContainer.AddTransient(interfaceType, serviceType);
                            break;
                    }

                    // The interface it was registered under is queued, because
                    // InitializeStartupTypes resolves instances through the container.
                    if (typeof(IStartupInitialization).IsAssignableFrom(type))
                    {
                        // Process, environment and integration services go to the front, so they
                        // initialize before the rest. Because each is inserted at index 0, the
                        // last one found runs first among them: A (plain), then P1 (process), then
                        // E1 (environment) gives [E1, P1, A].
                        if (typeof(IProcessService).IsAssignableFrom(type) || typeof(IEnvironmentService).IsAssignableFrom(type) || typeof(IIntegrationService).IsAssignableFrom(type))
                            startupTypes.Insert(0, interfaceType);
                        else
                            startupTypes.Add(interfaceType);
                    }
                }
            }

            // Initialize singletons after everything has been added to the container
            if (startupTypes.Count > 0)
            {
                InitializeStartupTypes(startupTypes);
            }
        }

        /// <summary>
        /// Gets either interfaceType or type. If interfaceType is generic, then its generic arguments are used to create type.
        /// </summary>
        private Type GetGenericServiceType(Type interfaceType, Type type)
        {
            // Both types must be generic: interface IRepo<Foo> with class Repo<> yields Repo<Foo>.
            // Otherwise the class is returned unchanged.
            if (interfaceType.IsGenericType && type.IsGenericType)
            {
                Type[] genericArguments = interfaceType.GetGenericArguments();
                if (genericArguments.Length > 0)
                    type = type.MakeGenericType(genericArguments);
            }

            return type;
        }

        private void InitializeStartupTypes(List<Type> startupTypes)
        {
            // Initialize singletons after container is built
            foreach (Type type in startupTypes)
            {
                // The instance is resolved through the container, so the one initialized is the
                // registered one; for a singleton that is the object later consumers receive.
                object service = mDiContainer.GetInstance(type);
                if (service is IStartupInitialization startupService)
                {
                    startupService.Initialize();
                }
            }
        }

        /// <summary>
        /// Concrete classes named ...ViewModel that derive from BaseNotifyPropertyChanged, and
        /// ...Window classes assignable to LoadableTypes.WindowType, are added as transients under
        /// their own type. Windows are skipped when WindowType is null, and no IsAdded check is
        /// made here.
        /// </summary>
        private void LoadUiFromAssembly(Assembly assembly)
        {
            IEnumerable<Type> assemblyTypes;

            try
            {
                // Unlike the service pass, no attribute is required, and every concrete class is
                // scanned.
                assemblyTypes = LoadableTypes.Get(assembly, true).Where(t => t.IsClass && !t.IsAbstract);
            }
            catch (NotSupportedException exc)
            {
                if (exc.Message.Contains(@"not supported in a dynamic assembly"))
                {
                    // This is an in-memory generated assembly, so no types will be exported
                    return;
                }

                throw;
            }

            // Get ViewModels
            List<Type> viewModelTypes = assemblyTypes.Where(t => typeof(BaseNotifyPropertyChanged).IsAssignableFrom(t) && t.Name.EndsWith("ViewModel")).ToList();

            // Assume ViewModel is a transient
            viewModelTypes.ForEach(t => mDiContainer.AddTransient(t));

            // Get Windows
            List<Type> windowTypes = assemblyTypes.Where(t => LoadableTypes.WindowType != null && LoadableTypes.WindowType.IsAssignableFrom(t) && t.Name.EndsWith("Window")).ToList();

            // Assume Window is a transient
            windowTypes.ForEach(t => mDiContainer.AddTransient(t));
        }
    }
}
