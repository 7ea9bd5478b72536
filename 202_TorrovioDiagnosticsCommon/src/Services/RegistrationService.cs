/*
 * Fills the dependency container in stages. First comes a fixed set of startup services such as
 * logging, paths and configuration. Next come all classes marked with RegistrationAttribute in the
 * qualifying assemblies. Last come view models and windows, after which the container resolves its
 * dependencies and the view model locator is set up. Classes that need startup initialization are
 * initialized right after their own registration, so they can rely only on what is already in the
 * container.
 */
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using IStartupInitialization = Torrovio.RaltaRix.IStartupInitialization;

namespace Torrovio.Diagnostics.Common.Services
{
    [ExcludeFromCodeCoverage]
    public class RegistrationService : IRegistrationService
    {
        public RegistrationService(IDIContainer container)
        {
            // A null container is rejected here, so later methods use Container without checking
            // it.
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            Container = container;
        }

        public IDIContainer Container { get; private set; }

        public virtual void RegisterStartupServices(string[] arguments)
        {
            // The logger is created directly rather than by the container so that the same
            // instance can be handed to the other startup services and initialized at the end.
            var fileLoggerService = new FileLoggerService(Container);
            Container.AddSingleton(typeof(IFileLoggerService), () => fileLoggerService);

            // The lambdas capture Container and resolve IFileSystemService and the other
            // dependencies only when they are invoked, not at registration.
            Container.AddSingleton(typeof(IFileSystemService), () => new FileSystemService(fileLoggerService));

            Container.AddSingleton(typeof(IPathService), () => new PathService(Container.GetInstance<IFileSystemService>(), fileLoggerService));

            Container.AddSingleton(typeof(ISerializationService), () => new SerializationService());

            Container.AddSingleton(typeof(IConsoleLoggerService), () => new ConsoleLoggerService());

            Container.AddSingleton(typeof(IConfigService), () => new ConfigService(
                Container.GetInstance<ISerializationService>(),
                Container.GetInstance<IFileSystemService>(),
                Container.GetInstance<IPathService>(),
                fileLoggerService));

            // The factory captures this call's arguments array; the logger is initialized after
            // this, once every startup registration is in place.
            Container.AddSingleton<IArgumentsService>(() => new ArgumentsService(arguments));

            ((IStartupInitialization)fileLoggerService).Initialize();
        }

        public virtual void RegisterRequiredServices(params Assembly[] assemblies)
        {
            Container.RegisterCoreServices();

            var qualifiedAssemblies = GetQualifiedAssemblies(assemblies, false);

            foreach (var assembly in qualifiedAssemblies)
            {
                IEnumerable<Type> assemblyTypes = LoadableTypes.Get(assembly, true)
                    .Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttributes<RegistrationAttribute>(false).Any());

                foreach (Type type in assemblyTypes)
                {
                    foreach (RegistrationAttribute registration in type.GetCustomAttributes<RegistrationAttribute>(false))
                    {
                        // Interfaces named on the attribute take priority. Only when it names none
                        // are all interfaces the class implements used, and a class with none at
                        // all throws.
                        IEnumerable<Type> interfaceTypes = registration.InterfaceTypes;
                        if (interfaceTypes.Count() == 0)
                        {
                            interfaceTypes = type.GetInterfaces();
                        }

                        if (interfaceTypes.Count() == 0)
                        {
                            throw new ApplicationException($@"{type} does not implement any interfaces");
                        }

                        // A single interface maps straight to the class, and an open generic class
                        // is closed over the interface's type arguments.
                        if (interfaceTypes.Count() == 1)
                        {
                            Type interfaceType = interfaceTypes.FirstOrDefault();
                            Type serviceType = GetGenericServiceType(interfaceType, type);

                            switch (registration.RegistrationType)
                            {
                                case RegistrationType.Singleton:
                                    Container.AddSingleton(interfaceType, serviceType);
                                    break;
                                default:
                                    Container.AddTransient(interfaceType, serviceType);
                                    break;
                            }
                        }
                        else if (registration.RegistrationType == RegistrationType.Singleton)
                        {
                            // With several interfaces, a singleton is registered once under its
                            // own type and each interface forwards to it, so all of them share one
                            // instance. A class S implementing IA and IB gives IA and IB both
                            // returning the S singleton.
                            Container.AddSingleton(type);
                            foreach (Type interfaceType in interfaceTypes)
                            {
                                Container.AddSingleton(interfaceType, () => Container.GetInstance(type));
                            }
                        }
                        else
                        {
                            // Transients get one registration per interface, so each resolve
                            // creates a new instance.
                            foreach (Type interfaceType in interfaceTypes)
                            {
                                Container.AddTransient(interfaceType, GetGenericServiceType(interfaceType, type));
                            }
                        }

                        // Call Initialize if service implements IStartupInitialization
                        if (typeof(IStartupInitialization).IsAssignableFrom(type))
                        {
                            // Initialization resolves through the first interface, which for a
                            // multi-interface singleton is the shared instance. It runs once for
                            // each RegistrationAttribute on the class.
                            object service = Container.GetInstance(interfaceTypes.First());
                            if (service is IStartupInitialization startupService)
                            {
                                startupService.Initialize();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public concrete view models and windows from the qualifying assemblies, including those
        /// from GetUIAssemblies, are registered as transients under their own types, using the same
        /// name and base-type rules as the assembly-load path.
        /// </summary>
        public void RegisterUI(params Assembly[] assemblies)
        {
            var qualifiedAssemblies = GetQualifiedAssemblies(assemblies, true);

            foreach (var assembly in qualifiedAssemblies)
            {
                var assemblyTypes = LoadableTypes.Get(assembly, false).Where(t => t.IsClass && t.IsPublic && !t.IsAbstract);

                List<Type> viewModelTypes = assemblyTypes.Where(t => typeof(BaseNotifyPropertyChanged).IsAssignableFrom(t) && t.Name.EndsWith("ViewModel")).ToList();

                // Assume ViewModel is a transient
                viewModelTypes.ForEach(t => Container.AddTransient(t));

                // Get Windows
                List<Type> windowTypes = assemblyTypes.Where(t => LoadableTypes.WindowType != null && LoadableTypes.WindowType.IsAssignableFrom(t) && t.Name.EndsWith("Window")).ToList();

                // Assume Window is a transient
                windowTypes.ForEach(t => Container.AddTransient(t));
            }

            // This runs only after every assembly's view models and windows are added, and
            // ViewModelLocator is initialized last against the finished container.
            Container.ResolveDependencies();

            ViewModelLocator.Initialize(Container);
        }

        public virtual void CreateMonitorServices()
        {
        }

        /// <summary>
        /// Derived classes override this to add assemblies to RegisterUI; a null result is
        /// tolerated.
        /// </summary>
        protected virtual IEnumerable<Assembly> GetUIAssemblies()
        {
            return new List<Assembly>();
        }

        private IEnumerable<Assembly> GetQualifiedAssemblies(IEnumerable<Assembly> assemblies, bool uiAssemblies)
        {
            // Inside this method GetExecutingAssembly and typeof(RegistrationService).Assembly
            // both name this library, so Distinct below leaves a single copy.
            var qualifiedAssemblies = new List<Assembly>
            {
                Assembly.GetExecutingAssembly(), // Torrovio.Diagnostics.Common assembly
                typeof(RegistrationService).Assembly,
                Assembly.GetEntryAssembly()
            };

            if (uiAssemblies)
            {
                var uiAsm = GetUIAssemblies();
                if (uiAsm != null)
                {
                    qualifiedAssemblies.AddRange(uiAsm);
                }
            }

            if (assemblies != null && assemblies.Count() > 0)
            {
                qualifiedAssemblies.AddRange(assemblies);
            }

            // GetEntryAssembly may return null, and nulls are filtered out; Distinct keeps any
            // assembly from being scanned twice.
            return qualifiedAssemblies.Where(a => a != null).Distinct();
        }

        /// <summary>
        /// Gets either interfaceType or type. If interfaceType is generic, then its generic arguments are used to create type.
        /// </summary>
        private Type GetGenericServiceType(Type interfaceType, Type type)
        {
            if (interfaceType.IsGenericType && type.IsGenericType)
            {
                var genericArguments = interfaceType.GetGenericArguments();
                if (genericArguments != null && genericArguments.Length > 0)
                    type = type.MakeGenericType(genericArguments);
            }

            return type;
        }
    }
}
