/*
 * Contract for a dependency-injection container that is also a .NET IServiceProvider and
 * IServiceContainer, and that is disposed when finished. Services are added as transient or
 * singleton, by interface and implementation pair, by a single type, or by factory. Only singleton
 * factories take a dispose flag. IsAdded reports whether a type is already registered. The Replace
 * and Stub methods swap an existing entry, and ParentProvider links the container to an outer
 * provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Torrovio.Shared
{
    public interface IDIContainer : IDIProvider, IServiceProvider, IServiceContainer, IDisposable
    {
        bool Primary { get; }

        bool Registered { get; }

        IServiceProvider ParentProvider { get; }

        void RegisterCoreServices();
        void ResolveDependencies();
        Type GetResolutionExceptionType();

        /// <summary>
        /// The class constraint restricts the implementation to reference types assignable to
        /// TInterface, and the compiler checks it. The Type-based overloads have no such
        /// compile-time check.
        /// </summary>
        void AddTransient<TInterface, TImplementation>()
            where TImplementation : class, TInterface;
        void AddTransient(Type interfaceType, Type implementationType);
        void AddTransient<TInterface>(Func<TInterface> factory);
        void AddTransient(Type interfaceType, Func<object> factory);
        void AddTransient<TService>()
            where TService : class;
        void AddTransient(Type serviceType);

        void AddSingleton<TInterface, TImplementation>()
            where TImplementation : class, TInterface;
        void AddSingleton(Type interfaceType, Type implementationType);
        void AddSingleton<TInterface>(Func<TInterface> factory);
        void AddSingleton<TInterface>(Func<TInterface> factory, bool dispose);
        void AddSingleton(Type interfaceType, Func<object> factory);
        void AddSingleton(Type interfaceType, Func<object> factory, bool dispose);
        void AddSingleton<TService>()
            where TService : class;
        void AddSingleton(Type serviceType);
        /// <summary>
        /// Registers one implementation type under several service types in a single call.
        /// </summary>
        void AddSingleton(IEnumerable<Type> interfaceTypes, Type implementationType);

        bool IsAdded<TService>()
            where TService : class;
        bool IsAdded(Type serviceType);

        void ReplaceTransient<TInterface, TImplementation>();
        void ReplaceSingleton<TInterface, TImplementation>();

        void StubTransient<TInterface>();
        void StubSingleton<TInterface>();
    }
}
