using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Core.ReflectionOnly;
using Torrovio.RaltaRix;

namespace Torrovio.Tests
{
    /// <summary>A loaded type as the reflection-only loader presents it (the service library reads its attributes).</summary>
    internal class TypeView : IReflectionOnlyType
    {
        public TypeView(IReflectionOnlyAssembly assembly, Type type) { Assembly = assembly; Type = type; }
        public IReflectionOnlyAssembly Assembly { get; }
        public Type Type { get; }
        public string FullName => Type.FullName;
        public bool HasAttribute<T>() => GetAttributes<T>().Any();
        public IEnumerable<IReflectionOnlyAttribute> GetAttributes() => Type.GetCustomAttributesData().Select(a => new ReflectionOnlyAttribute(a));
        public IEnumerable<IReflectionOnlyAttribute> GetAttributes<T>() => GetAttributes().Where(a => a.AttributeTypeName == typeof(T).FullName);
    }

    /// <summary>The product library as the reflection-only loader presents it, from the types Mono can load.</summary>
    internal class ProductAssemblyView : IReflectionOnlyAssembly
    {
        private readonly Assembly mAssembly;
        public ProductAssemblyView(Assembly assembly) { mAssembly = assembly; }
        public string FullName => mAssembly.FullName;
        public AssemblyName GetName() => mAssembly.GetName();
        public IEnumerable<IReflectionOnlyType> GetTypes()
        {
            Type[] types;
            try { types = mAssembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(Loads).Select(t => new TypeView(this, t));
        }
        public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
        public bool HasAttribute<T>() => mAssembly.GetCustomAttributesData().Any(a => a.AttributeType.FullName == typeof(T).FullName);

        // a type whose fields or members name WPF types does not load under Mono
        private static bool Loads(Type type)
        {
            try { typeof(IStartupInitialization).IsAssignableFrom(type); return true; }
            catch (TypeLoadException) { return false; }
        }
    }
}
