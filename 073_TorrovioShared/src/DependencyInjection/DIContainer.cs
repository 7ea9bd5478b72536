using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Torrovio.Shared.DependencyInjection
{
    /// <summary>
    /// The dependency injection container every program builds its services in.
    /// <para>Rules: an Add keeps a service type's first registration (a later load or scan does not replace what a program
    /// registered before it); Replace and the IServiceContainer calls replace it; <see cref="RegisterCoreServices"/> only adds
    /// what is not added yet. A singleton is made once, on first request,
    /// and one registered for several interfaces is one instance for all of them. An implementation is built through
    /// its public constructor with the most parameters that can all be resolved (a parameter with a default value
    /// may stay unresolved). A type registered nowhere is asked of the parent provider; a concrete class that is not
    /// registered is built as a transient. Anything else throws <see cref="DIResolutionException"/>.</para>
    /// </summary>
    public class DIContainer : IDIScopedContainer
    {
        #region Fields

        private readonly Dictionary<Type, Registration> mRegistrations = new Dictionary<Type, Registration>();
        private readonly Dictionary<Type, ConstructorInfo> mConstructors = new Dictionary<Type, ConstructorInfo>();
        private readonly List<IDisposable> mDisposables = new List<IDisposable>();
        private readonly object mSync = new object();
        private bool mDisposed;

        [ThreadStatic]
        private static HashSet<Type> sBuilding;

        #endregion

        #region Constructors

        /// <summary>
        /// A program's primary container.
        /// </summary>
        public DIContainer()
            : this(null, true)
        {
        }

        /// <summary>
        /// A container that asks <paramref name="parentProvider"/> for what it does not hold.
        /// </summary>
        public DIContainer(IServiceProvider parentProvider)
            : this(parentProvider, false)
        {
        }

        internal DIContainer(IServiceProvider parentProvider, bool primary)
        {
            ParentProvider = parentProvider;
            Primary = primary;

            var self = new Registration { Instance = this, Created = true, Singleton = true, ImplementationType = GetType() };
            foreach (var type in new[] { typeof(IDIContainer), typeof(IDIScopedContainer), typeof(IDIProvider), typeof(IServiceProvider), typeof(IServiceContainer) })
            {
                mRegistrations[type] = self;
            }
            AddSingleton<IDIContainerFactory>(() => new DIContainerFactory(this), false);
        }

        #endregion

        #region Properties

        public bool Primary { get; private set; }

        /// <summary>
        /// True once the core services are registered.
        /// </summary>
        public bool Registered { get; private set; }

        public IServiceProvider ParentProvider { get; private set; }

        #endregion

        #region Setup

        /// <summary>
        /// Registers the shared services (logging, files, persistence, configuration, feature switches, waits, tasks, the
        /// remoting registration) as singletons, each only where the service is not added yet, so a service registered
        /// before stays.
        /// </summary>
        public void RegisterCoreServices()
        {
            foreach (var pair in CoreServices)
            {
                if (!IsAdded(pair.Key))
                {
                    AddSingleton(pair.Key, pair.Value);
                }
            }
            // The file logger is the logger service too: the container's logger answers for both.
            if (!IsAdded(typeof(ILoggerService)))
            {
                AddSingleton(typeof(ILoggerService), () => GetInstance(typeof(ILogger)) as ILoggerService, false);
            }
            Registered = true;
        }

        /// <summary>
        /// The shared services <see cref="RegisterCoreServices"/> registers: service type, implementation type.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<Type, Type>> CoreServices
        {
            get
            {
                yield return Core<ILogger, Torrovio.Shared.Logger.FileLogger>();
                yield return Core<ILoggerFactory, Torrovio.Shared.Logger.FileLoggerFactory>();
                yield return Core<ILoggerOptionsService, Torrovio.Shared.Logger.LoggerOptionsService>();
                yield return Core<ILoggerLogLevelConverter, Torrovio.Shared.Logger.FileLoggerLogLevelConverter>();
                yield return Core<Torrovio.Shared.Logger.IFileLoggerConfigFactory, Torrovio.Shared.Logger.FileLoggerConfigFactory>();
                yield return Core<IFileService, Torrovio.Shared.System.Services.FileService>();
                yield return Core<IDirectoryService, Torrovio.Shared.System.Services.DirectoryService>();
                yield return Core<IWaitService, Torrovio.Shared.System.Services.WaitService>();
                yield return Core<IPauseService, Torrovio.Shared.System.Services.PauseService>();
                yield return Core<ISyncEventFactory, Torrovio.Shared.System.Services.SyncEventFactory>();
                yield return Core<ITaskRunner, Torrovio.Shared.System.Services.TaskRunner>();
                yield return Core<IZipFileFactory, Torrovio.Shared.System.Services.ZipFileFactory>();
                yield return Core<ISerializerService, Torrovio.Shared.Persistence.SerializerService>();
                yield return Core<IConversionService, Torrovio.Shared.Persistence.ConversionService>();
                yield return Core<IPersistorFactory, Torrovio.Shared.Persistence.PersistorFactory>();
                yield return Core<IPersistenceService, Torrovio.Shared.Persistence.PersistenceService>();
                yield return Core<IConfigurationLocationService, Torrovio.Shared.Configuration.ConfigurationLocationService>();
                yield return Core<Torrovio.Shared.Configuration.ICommonConfigConfigurationLocationService, Torrovio.Shared.Configuration.CommonConfigConfigurationLocationService>();
                yield return Core<IConfigurationService, Torrovio.Shared.Configuration.ConfigurationService>();
                yield return Core<Torrovio.Shared.FeatureSwitch.IFeatureSwitchConfigurationFactory, Torrovio.Shared.FeatureSwitch.FeatureSwitchConfigurationFactory>();
                yield return Core<IFeatureSwitchService, Torrovio.Shared.FeatureSwitch.FeatureSwitchService>();
                yield return Core<ICompressionService, CompressionService>();
                yield return Core<IChecksumService, ChecksumService>();
                yield return Core<Torrovio.Shared.Remoting.IRemotingRegistrationService, Torrovio.Shared.Remoting.Services.RemotingRegistrationService>();
            }
        }

        private static KeyValuePair<Type, Type> Core<TInterface, TImplementation>()
            where TImplementation : class, TInterface
        {
            return new KeyValuePair<Type, Type>(typeof(TInterface), typeof(TImplementation));
        }

        /// <summary>
        /// Works out, for every registered implementation, the constructor it will be built with from what is
        /// registered now. A later registration drops what was worked out.
        /// </summary>
        public void ResolveDependencies()
        {
            List<Type> types;
            lock (mSync)
            {
                types = mRegistrations.Values.Where(r => r.Factory == null && !r.Created && r.ImplementationType != null && !r.ImplementationType.ContainsGenericParameters)
                    .Select(r => r.ImplementationType).Distinct().ToList();
            }
            foreach (var type in types)
            {
                var constructor = SelectConstructor(type);
                if (constructor != null)
                {
                    lock (mSync)
                    {
                        mConstructors[type] = constructor;
                    }
                }
            }
        }

        public Type GetResolutionExceptionType()
        {
            return typeof(DIResolutionException);
        }

        #endregion

        #region Registration

        public void AddTransient<TInterface, TImplementation>()
            where TImplementation : class, TInterface
        {
            AddTransient(typeof(TInterface), typeof(TImplementation));
        }

        public void AddTransient(Type interfaceType, Type implementationType)
        {
            Register(new[] { interfaceType }, new Registration { ImplementationType = CheckImplementation(interfaceType, implementationType) });
        }

        public void AddTransient<TInterface>(Func<TInterface> factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            AddTransient(typeof(TInterface), () => factory());
        }

        public void AddTransient(Type interfaceType, Func<object> factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            Register(new[] { interfaceType }, new Registration { Factory = factory });
        }

        public void AddTransient<TService>()
            where TService : class
        {
            AddTransient(typeof(TService));
        }

        public void AddTransient(Type serviceType)
        {
            AddTransient(serviceType, serviceType);
        }

        public void AddSingleton<TInterface, TImplementation>()
            where TImplementation : class, TInterface
        {
            AddSingleton(typeof(TInterface), typeof(TImplementation));
        }

        public void AddSingleton(Type interfaceType, Type implementationType)
        {
            AddSingleton(new[] { interfaceType }, implementationType);
        }

        public void AddSingleton<TInterface>(Func<TInterface> factory)
        {
            AddSingleton(factory, true);
        }

        /// <param name="dispose">False when the instance belongs to someone else: disposing the container leaves it alone.</param>
        public void AddSingleton<TInterface>(Func<TInterface> factory, bool dispose)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            AddSingleton(typeof(TInterface), () => factory(), dispose);
        }

        public void AddSingleton(Type interfaceType, Func<object> factory)
        {
            AddSingleton(interfaceType, factory, true);
        }

        public void AddSingleton(Type interfaceType, Func<object> factory, bool dispose)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            Register(new[] { interfaceType }, new Registration { Factory = factory, Singleton = true, Dispose = dispose });
        }

        public void AddSingleton<TService>()
            where TService : class
        {
            AddSingleton(typeof(TService));
        }

        public void AddSingleton(Type serviceType)
        {
            AddSingleton(serviceType, serviceType);
        }

        /// <summary>
        /// One instance of <paramref name="implementationType"/> serves all of <paramref name="interfaceTypes"/>.
        /// </summary>
        public void AddSingleton(IEnumerable<Type> interfaceTypes, Type implementationType)
        {
            if (interfaceTypes == null) throw new ArgumentNullException(nameof(interfaceTypes));
            var types = interfaceTypes.ToArray();
            foreach (var type in types)
            {
                CheckImplementation(type, implementationType);
            }
            Register(types, new Registration { ImplementationType = implementationType, Singleton = true });
        }

        public bool IsAdded<TService>()
            where TService : class
        {
            return IsAdded(typeof(TService));
        }

        /// <summary>
        /// Whether this container itself holds a registration for the type (the parent is not asked).
        /// </summary>
        public bool IsAdded(Type serviceType)
        {
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            return FindRegistration(serviceType) != null;
        }

        public void ReplaceTransient<TInterface, TImplementation>()
        {
            Register(new[] { typeof(TInterface) }, new Registration { ImplementationType = CheckImplementation(typeof(TInterface), typeof(TImplementation)) }, true);
        }

        public void ReplaceSingleton<TInterface, TImplementation>()
        {
            Register(new[] { typeof(TInterface) }, new Registration { ImplementationType = CheckImplementation(typeof(TInterface), typeof(TImplementation)), Singleton = true }, true);
        }

        /// <summary>
        /// Registers a stand-in for <typeparamref name="TInterface"/> that does nothing: its methods return default values.
        /// </summary>
        public void StubTransient<TInterface>()
        {
            CheckStub(typeof(TInterface));
            AddTransient(typeof(TInterface), () => new StubProxy(typeof(TInterface)).GetTransparentProxy());
        }

        /// <summary>
        /// As <see cref="StubTransient{TInterface}"/>, one instance.
        /// </summary>
        public void StubSingleton<TInterface>()
        {
            CheckStub(typeof(TInterface));
            AddSingleton(typeof(TInterface), () => new StubProxy(typeof(TInterface)).GetTransparentProxy(), false);
        }

        private void Register(IEnumerable<Type> serviceTypes, Registration registration, bool replace = false)
        {
            lock (mSync)
            {
                CheckDisposed();
                foreach (var type in serviceTypes)
                {
                    if (type == null) throw new ArgumentNullException("interfaceType");
                    if (!replace && mRegistrations.ContainsKey(type))
                    {
                        continue;
                    }
                    mRegistrations[type] = registration;
                }
                mConstructors.Clear();
            }
        }

        private static Type CheckImplementation(Type serviceType, Type implementationType)
        {
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            if (implementationType == null) throw new ArgumentNullException(nameof(implementationType));
            if (implementationType.IsAbstract || implementationType.IsInterface)
            {
                throw new ArgumentException($"'{implementationType}' cannot be created: it is abstract or an interface.", nameof(implementationType));
            }
            var assignable = serviceType.ContainsGenericParameters
                ? implementationType.IsGenericTypeDefinition
                : serviceType.IsAssignableFrom(implementationType);
            if (!assignable)
            {
                throw new ArgumentException($"'{implementationType}' does not implement '{serviceType}'.", nameof(implementationType));
            }
            return implementationType;
        }

        private static void CheckStub(Type type)
        {
            if (!type.IsInterface)
            {
                throw new ArgumentException($"Only an interface can be stubbed, not '{type}'.");
            }
        }

        #endregion

        #region Resolution

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public T TryGetInstance<T>()
        {
            var instance = TryGetInstance(typeof(T));
            return instance is T ? (T)instance : default(T);
        }

        /// <exception cref="DIResolutionException">The type cannot be resolved.</exception>
        public object GetInstance(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            object instance;
            if (!TryResolve(type, out instance))
            {
                throw new DIResolutionException(type, $"No service is registered for '{type}'.");
            }
            return instance;
        }

        /// <summary>
        /// The instance, or null when the type or one of its dependencies cannot be resolved. An exception thrown by
        /// a constructor or factory still comes through.
        /// </summary>
        public object TryGetInstance(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            try
            {
                object instance;
                return TryResolve(type, out instance) ? instance : null;
            }
            catch (DIResolutionException)
            {
                return null;
            }
        }

        public object GetService(Type serviceType)
        {
            return TryGetInstance(serviceType);
        }

        public IEnumerable<ServiceInformation> GetRegisteredServices()
        {
            lock (mSync)
            {
                return mRegistrations.Select(r => new ServiceInformation(r.Key,
                    r.Value.ImplementationType ?? (r.Value.Created && r.Value.Instance != null ? r.Value.Instance.GetType() : null))).ToList();
            }
        }

        private bool TryResolve(Type type, out object instance)
        {
            CheckDisposed();
            var registration = FindRegistration(type);
            if (registration != null)
            {
                instance = Create(registration, type);
                return true;
            }

            if (ParentProvider != null)
            {
                instance = ParentProvider.GetService(type);
                if (instance != null)
                {
                    return true;
                }
            }

            if (IsBuildable(type))
            {
                instance = Build(type);
                return true;
            }

            instance = null;
            return false;
        }

        private Registration FindRegistration(Type type)
        {
            lock (mSync)
            {
                Registration registration;
                if (mRegistrations.TryGetValue(type, out registration))
                {
                    return registration;
                }

                // an open generic registration serves every closed form of the service type
                if (type.IsGenericType && !type.IsGenericTypeDefinition
                    && mRegistrations.TryGetValue(type.GetGenericTypeDefinition(), out registration)
                    && registration.ImplementationType != null)
                {
                    var closed = new Registration
                    {
                        ImplementationType = registration.ImplementationType.MakeGenericType(type.GetGenericArguments()),
                        Singleton = registration.Singleton,
                    };
                    mRegistrations[type] = closed;
                    return closed;
                }
                return null;
            }
        }

        private object Create(Registration registration, Type serviceType)
        {
            if (!registration.Singleton)
            {
                return registration.Factory != null ? registration.Factory() : Build(registration.ImplementationType);
            }

            lock (registration)
            {
                if (!registration.Created)
                {
                    var instance = registration.Factory != null ? registration.Factory() : Build(registration.ImplementationType);
                    registration.Instance = instance;
                    registration.Created = true;
                    var disposable = instance as IDisposable;
                    if (registration.Dispose && disposable != null && !ReferenceEquals(instance, this))
                    {
                        lock (mSync)
                        {
                            mDisposables.Add(disposable);
                        }
                    }
                }
                return registration.Instance;
            }
        }

        private object Build(Type type)
        {
            if (sBuilding == null)
            {
                sBuilding = new HashSet<Type>();
            }
            if (!sBuilding.Add(type))
            {
                throw new DIResolutionException(type, $"Circular dependency: '{type}' depends on itself.");
            }

            try
            {
                ConstructorInfo constructor;
                lock (mSync)
                {
                    mConstructors.TryGetValue(type, out constructor);
                }
                constructor = constructor ?? SelectConstructor(type);
                if (constructor == null)
                {
                    throw new DIResolutionException(type, $"No public constructor of '{type}' has parameters that can all be resolved.");
                }

                var arguments = constructor.GetParameters().Select(p => ResolveParameter(type, p)).ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                sBuilding.Remove(type);
            }
        }

        private object ResolveParameter(Type owner, ParameterInfo parameter)
        {
            object value;
            if (TryResolve(parameter.ParameterType, out value))
            {
                return value;
            }
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            throw new DIResolutionException(parameter.ParameterType, $"'{owner}' needs '{parameter.ParameterType}', which is not registered.");
        }

        /// <summary>
        /// The public constructor with the most parameters that can all be resolved, or null.
        /// </summary>
        private ConstructorInfo SelectConstructor(Type type)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, new HashSet<Type> { type })));
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (FindRegistration(type) != null)
            {
                return true;
            }
            if (ParentProvider != null && ParentProvider.GetService(type) != null)
            {
                return true;
            }
            if (!IsBuildable(type) || !visiting.Add(type))
            {
                return false;
            }
            var result = type.GetConstructors().Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, visiting)));
            visiting.Remove(type);
            return result;
        }

        /// <summary>
        /// A concrete class that may be built without being registered.
        /// </summary>
        private static bool IsBuildable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;
        }

        #endregion

        #region IServiceContainer

        public void AddService(Type serviceType, object serviceInstance)
        {
            AddService(serviceType, serviceInstance, false);
        }

        /// <param name="promote">Also add it to the parent, when the parent is a service container.</param>
        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            if (promote && ParentProvider is IServiceContainer parent)
            {
                parent.AddService(serviceType, serviceInstance, true);
                return;
            }
            Register(new[] { serviceType }, new Registration { Instance = serviceInstance, Created = true, Singleton = true, Dispose = false, ImplementationType = serviceInstance?.GetType() }, true);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            AddService(serviceType, callback, false);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            if (promote && ParentProvider is IServiceContainer parent)
            {
                parent.AddService(serviceType, callback, true);
                return;
            }
            Register(new[] { serviceType }, new Registration { Factory = () => callback(this, serviceType), Singleton = true, Dispose = false }, true);
        }

        public void RemoveService(Type serviceType)
        {
            RemoveService(serviceType, false);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            if (promote && ParentProvider is IServiceContainer parent)
            {
                parent.RemoveService(serviceType, true);
                return;
            }
            lock (mSync)
            {
                mRegistrations.Remove(serviceType);
                mConstructors.Clear();
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the singletons this container made (those registered with dispose set), last made first.
        /// </summary>
        public void Dispose()
        {
            List<IDisposable> disposables;
            lock (mSync)
            {
                if (mDisposed)
                {
                    return;
                }
                mDisposed = true;
                disposables = Enumerable.Reverse(mDisposables).ToList();
                mDisposables.Clear();
                mRegistrations.Clear();
                mConstructors.Clear();
            }
            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
        }

        private void CheckDisposed()
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException(nameof(DIContainer));
            }
        }

        #endregion

        #region Nested Types

        private sealed class Registration
        {
            public Type ImplementationType;
            public Func<object> Factory;
            public bool Singleton;
            public bool Dispose = true;
            public bool Created;
            public object Instance;
        }

        /// <summary>
        /// The stand-in <see cref="StubTransient{TInterface}"/> registers: every call returns the default value of
        /// its return type, and out parameters are left at their defaults.
        /// </summary>
        private sealed class StubProxy : RealProxy
        {
            public StubProxy(Type interfaceType)
                : base(interfaceType)
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                var returnType = method.ReturnType;
                var result = returnType != typeof(void) && returnType.IsValueType ? Activator.CreateInstance(returnType) : null;
                var parameters = method.GetParameters();
                var outArgs = (object[])call.Args.Clone();
                for (int i = 0; i < parameters.Length; i++)
                {
                    var type = parameters[i].ParameterType;
                    if (type.IsByRef && parameters[i].IsOut)
                    {
                        type = type.GetElementType();
                        outArgs[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                    }
                }
                return new ReturnMessage(result, outArgs, outArgs.Length, call.LogicalCallContext, call);
            }
        }

        #endregion
    }
}
