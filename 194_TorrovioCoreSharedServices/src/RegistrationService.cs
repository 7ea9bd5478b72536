/*
 * Registers services, view models and windows in a dependency-injection container by scanning
 * assemblies through reflection. A subclass supplies RegisterPlugin and can widen the UI assembly
 * set through GetUIAssemblies. Startup values are registered first. RegisterRequiredServices then
 * maps each class marked with RegistrationAttribute to its interfaces and initializes the logger.
 * RegisterUI adds view models and windows by naming convention, then resolves dependencies and
 * hands the container to ViewModelLocator. Assembly-resolve handlers attached in the constructor
 * load missing dependencies from the executing assembly's folder. The type scans skip types that
 * cannot load, so a runtime without WPF still works.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Shared;
using Assembly = System.Reflection.Assembly;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Registers services and ui components via attribute or convention
    /// </summary>
    public abstract class RegistrationService<T> : IRegistrationService<T>
        where T : new()
    {
        #region Abstract/Public Properties

        public abstract bool RegisterPlugin(out string error);

        public RegistrationService(IDIContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            Container = container;
            // Each constructed instance attaches its own pair of handlers to the current
            // AppDomain.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += ReflectionOnlyAssemblyResolve;
        }

        public IDIContainer Container { get; private set; }

        #endregion

        #region Public Methods

        public virtual void RegisterStartupServices(string[] arguments, T options)
        {
            // A null options value is replaced by a default instance, which is why T requires a
            // parameterless constructor.
            if (options == null) options = new T();
            // Both registrations are singleton factories that capture the given arguments and
            // options, so every resolution returns the same objects.
            Container.AddSingleton<IArgumentsService>(() =>
                {
                    return new ArgumentsService(arguments);
                });
            Container.AddSingleton<T>(() =>
                {
                    return options;
                });
        }

        public virtual void RegisterRequiredServices(params Assembly[] assemblies)
        {
            Container.RegisterCoreServices();

            // UI assemblies are left out here; only the core assemblies and the caller's are
            // scanned.
            foreach (var assembly in GetQualifiedAssemblies(assemblies, false))
            {
                // Only exported concrete classes with the attribute are taken, and
                // HasLoadableMethods drops those that could not be created on this runtime.
                var classTypes = GetLoadableTypes(assembly, true)
                    .Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttributes<RegistrationAttribute>(false).Any() && HasLoadableMethods(t));

                foreach (var type in classTypes)
                {
                    // A class can carry several attributes, and each one is registered on its own.
                    foreach (var attribute in type.GetCustomAttributes<RegistrationAttribute>(false))
                    {
                        // Interfaces named on the attribute take precedence; when it names none,
                        // every interface the class implements is used.
                        var interfaces = attribute.InterfaceTypes;

                        if (!interfaces.Any())
                        {
                            interfaces = type.GetInterfaces();
                        }

                        if (!interfaces.Any())
                        {
                            throw new ApplicationException($"{type} does not implement any interfaces");
                        }

                        // With one interface the class is mapped directly, with an open generic
                        // class closed over the interface's type arguments.
                        if (interfaces.Count() == 1)
                        {
                            var interfaceType = interfaces.FirstOrDefault();
                            var classType = GetGenericServiceType(interfaceType, type);

                            if (attribute.RegistrationType == RegistrationType.Singleton)
                            {
                                Container.AddSingleton(interfaceType, classType);
                            }
                            else
                            {
                                Container.AddTransient(interfaceType, classType);
                            }
                        }
                        else if (attribute.RegistrationType == RegistrationType.Singleton)
                        {
                            // With several interfaces a singleton is registered once as its
                            // concrete type, and each interface forwards to that instance. All
                            // interfaces therefore resolve to one shared object, not one per
                            // interface.
                            Container.AddSingleton(type);

                            foreach (var interfaceType in interfaces)
                            {
                                Container.AddSingleton(interfaceType, () =>
                                    {
                                        return Container.GetInstance(type);
                                    });
                            }
                        }
                        else
                        {
                            // Transient classes need no sharing, so each interface gets its own
                            // mapping and a new object per resolution.
                            foreach (var interfaceType in interfaces)
                            {
                                Container.AddTransient(interfaceType, GetGenericServiceType(interfaceType, type));
                            }
                        }
                    }
                }
            }

            // The logger is resolved only after all registrations, so ILogger must be registered
            // by then, either by the core services or by an attributed class.
            var logger = Container.GetInstance<ILogger>();
            try
            {
                logger.Initialize();
            }
            catch (ConfigurationFileException cfe)
            {
                // Rethrowing the exception as this is a fatal error
                throw new ApplicationException($"{cfe.Message}\r\n\r\nYou can either edit or delete the '{cfe.FilePath}' to resolve it and then restart the application.", cfe);
            }
            catch (JsonReaderException jre)
            {
                string message = $"A configuration file contains an invalid value and Robot Studio cannot continue. Robot Studio will close when you dismiss this message.\r\n\r\n" +
                    $"To resolve this error, open the {logger.ConfigFileName} file in a text editor and replace the invalid value " +
                    $"'{jre.Path}' that is found on line # {jre.LineNumber} at position {jre.LinePosition}.\r\n\r\n" +
                    $"Error message: {jre.Message.Replace($" Path '{jre.Path}', line {jre.LineNumber}, position {jre.LinePosition}.", "")}";
                throw new ApplicationException(message, jre);
            }
        }

        public void RegisterUI(params Assembly[] assemblies)
        {
            // Here the UI assemblies from GetUIAssemblies are added to the scan, and all types are
            // searched, not just exported ones.
            foreach (var assembly in GetQualifiedAssemblies(assemblies, true))
            {
                var types = GetLoadableTypes(assembly, false).Where(t => t.IsClass && t.IsPublic && !t.IsAbstract);

                // A view model must both derive from BindableBase and have a name ending in
                // "ViewModel"; either alone is not enough.
                var viewModelTypes = types.Where(t => typeof(BindableBase).IsAssignableFrom(t) && t.Name.EndsWith("ViewModel")).ToList();
                viewModelTypes.ForEach(t => Container.AddTransient(t));

                // When WPF is absent sWindowType is null, so no window is registered and the scan
                // goes on without failing.
                var windowTypes = types.Where(t => sWindowType != null && sWindowType.IsAssignableFrom(t) && t.Name.EndsWith("Window")).ToList();
                windowTypes.ForEach(t => Container.AddTransient(t));
            }

            // Dependency resolution and the locator run once, after every assembly's types have
            // been added.
            Container.ResolveDependencies();
            ViewModelLocator.Initialize(Container);
        }

        public virtual void CreateMonitorServices()
        {
        }

        #endregion Public Methods

        #region Protected Virtual Methods

        [ExcludeFromCodeCoverage]
        protected virtual IEnumerable<Assembly> GetUIAssemblies()
        {
            // By default the only UI assembly is the one holding this class.
            return new List<Assembly>()
            {
                typeof(RegistrationService<T>).Assembly
            };
        }

        #endregion Protected Virtual Methods

        #region Private Methods

        private Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string path = args.RequestingAssembly?.Location;
            // A requesting assembly whose file has gone missing is not served; when it has no
            // requester, the lookup goes ahead.
            if (path != null && !File.Exists(path)) return null;

            string dllname = args.Name.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];
            // Satellite resource assemblies are declined so that resource lookup can fall back to
            // its default culture.
            if (dllname.EndsWith(".resources", StringComparison.OrdinalIgnoreCase)) return null;

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Loaded assemblies are searched from the most recently loaded and must match the full
            // name exactly, version and key included.
            for (int i = assemblies.Length - 1; i >= 0; i--)
            {
                if (assemblies[i].FullName == args.Name)
                {
                    return assemblies[i];
                }
            }

            // Otherwise the file is looked for beside the executing assembly, e.g. "Foo" becomes
            // "<folder>/Foo.dll"; without that file, resolution fails with null.
            path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), $"{dllname}.dll");
            if (!File.Exists(path)) return null;
            return Assembly.LoadFrom(path);
        }

        /// <summary>
        /// Handles reflection-only resolution by loading the requesting assembly's file
        /// for reflection only.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private Assembly ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string path = args.RequestingAssembly?.Location;
            if (!File.Exists(path)) return null;
            return Assembly.ReflectionOnlyLoadFrom(path);
        }

        private IEnumerable<Assembly> GetQualifiedAssemblies(IEnumerable<Assembly> assemblies, bool uiAssemblies)
        {
            // The entry assembly can be null, for example under a host that is not managed. The
            // nulls are filtered out below, and Distinct collapses the repeated entry.
            List<Assembly> coreAssemblies = new List<Assembly>()
            {
                Assembly.GetExecutingAssembly(),
                typeof(RegistrationService<T>).Assembly,
                typeof(RegistrationService<T>).Assembly,
                Assembly.GetEntryAssembly()
            };

            if (uiAssemblies)
            {
                var uiAssemblyList = GetUIAssemblies();

                if (uiAssemblyList != null)
                {
                    coreAssemblies.AddRange(uiAssemblyList);
                }
            }

            if (assemblies != null && assemblies.Count() > 0)
            {
                coreAssemblies.AddRange(assemblies);
            }

            return coreAssemblies.Where(a => a != null).Distinct();
        }

        /// <summary>
        /// The types of the assembly that load: the library also holds WPF types, which a runtime
        /// without WPF (Mono) cannot load.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly, bool exportedOnly)
        {
            try
            {
                return exportedOnly ? assembly.GetExportedTypes() : assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail, the exception's Types array holds null in their places.
                // The survivors are filtered again for visibility and for whether they load.
                return e.Types.Where(t => t != null && (!exportedOnly || t.IsVisible) && IsLoadable(t));
            }
        }

        /// <summary>
        /// False for a type whose fields or bases name WPF types where WPF is missing.
        /// </summary>
        private static bool IsLoadable(Type type)
        {
            try
            {
                // The check touches the type's inheritance chain. A TypeLoadException thrown from
                // it marks the type as unusable.
                return typeof(object).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// False for a class whose methods name WPF types where WPF is missing (Mono): it cannot be
        /// created there. Asked of registered classes only, as Mono fails harder on some other types.
        /// </summary>
        private static bool HasLoadableMethods(Type type)
        {
            try
            {
                // GetMethods does not return null, so this is true unless reading the method
                // signatures throws TypeLoadException.
                return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private Type GetGenericServiceType(Type interfaceType, Type type)
        {
            // A class is closed only when both types are generic: for IRepo<Foo> and Repo<>, the
            // result is Repo<Foo>. Otherwise the class is returned unchanged.
            if (interfaceType.IsGenericType && type.IsGenericType)
            {
                var generics = interfaceType.GetGenericArguments();

                if (generics != null && generics.Length > 0)
                {
                    type = type.MakeGenericType(generics);
                }
            }

            return type;
        }

        #endregion Private Methods

        #region Private Fields

        // WPF's Window, named by its assembly, so that a runtime without WPF (Mono) finds no window type
        // instead of failing.
        private static readonly Type sWindowType = Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false);

        // The core UI classes stand in this library, not in an assembly of their own; it is named through this
        // class, since TorrovioWindow (a WPF window) cannot be loaded where WPF is missing (Mono).

        #endregion Private Fields
    }
}
