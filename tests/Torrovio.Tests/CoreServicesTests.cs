using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Xunit;

namespace Torrovio.Tests
{
    public class CoreServicesTests
    {
        public interface IFirst { }
        public interface ISecond { }
        public interface IThird { }
        public interface IFourth { }

        [Service(typeof(IFirst), ServiceType.Singleton, SupportedContainers.Studio)]
        [Service(typeof(ISecond), ServiceType.Transient, SupportedContainers.RuntimeEngine, ServicePromotionMode.Promote)]
        [Service(typeof(IThird))]
        [Service(typeof(IFourth), ServiceType.GloballyShared)]
        public class SampleService : IFirst, ISecond, IThird, IFourth { }

        [Service(typeof(IFirst), ServiceType.OnDemand, SupportedContainers.Runtime)]
        public class OnDemandService : IFirst { }

        [Service(typeof(IFirst), Type = ServiceType.Prototype)]
        [Service(typeof(ISecond), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer)]
        [Service(typeof(IThird), Containers = SupportedContainers.Recording, PromotionMode = ServicePromotionMode.Promote)]
        public class NamedArgumentService : IFirst, ISecond, IThird { }

        private class TypeView : IReflectionOnlyType
        {
            public TypeView(IReflectionOnlyAssembly assembly, Type type) { Assembly = assembly; Type = type; }
            public IReflectionOnlyAssembly Assembly { get; }
            public Type Type { get; }
            public string FullName => Type.FullName;
            public bool HasAttribute<T>() => GetAttributes<T>().Any();
            public IEnumerable<IReflectionOnlyAttribute> GetAttributes() => Type.GetCustomAttributesData().Select(a => new ReflectionOnlyAttribute(a));
            public IEnumerable<IReflectionOnlyAttribute> GetAttributes<T>() => GetAttributes().Where(a => a.AttributeTypeName == typeof(T).FullName);
        }

        private class AssemblyView : IReflectionOnlyAssembly
        {
            private readonly Type[] mTypes;
            private readonly bool mServiceAssembly;
            public AssemblyView(bool serviceAssembly, params Type[] types) { mServiceAssembly = serviceAssembly; mTypes = types; }
            public string FullName => "Torrovio.Sample";
            public AssemblyName GetName() => new AssemblyName(FullName);
            public IEnumerable<IReflectionOnlyType> GetTypes() => mTypes.Select(t => new TypeView(this, t));
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => mServiceAssembly && typeof(T) == typeof(ServiceAssemblyAttribute);
        }

        private static ServiceLibraryCreator Creator() => new ServiceLibraryCreator(null, null, null, null);

        [Fact]
        public void ServiceLibraryFilesEachAttributeFormAsSingletonOrTransient()
        {
            var library = Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(SampleService), typeof(OnDemandService)));

            var entries = library.AssemblyEntries.Single().ClassEntries;
            var sample = entries.Single(c => c.TypeName == typeof(SampleService).FullName);
            var first = sample.SingletonEntries.Single(e => e.TypeName == typeof(IFirst).FullName);
            Assert.Equal(SupportedContainers.Studio, first.SupportedContainers);
            var second = sample.TransientEntries.Single();
            Assert.Equal(typeof(ISecond).FullName, second.TypeName);
            Assert.Equal(ServicePromotionMode.Promote, second.PromotionMode);
            // the short forms: a singleton in every container unless the attribute says otherwise
            Assert.Equal(SupportedContainers.All, sample.SingletonEntries.Single(e => e.TypeName == typeof(IThird).FullName).SupportedContainers);
            Assert.Equal(SupportedContainers.All, sample.SingletonEntries.Single(e => e.TypeName == typeof(IFourth).FullName).SupportedContainers);
            Assert.Equal(3, sample.SingletonEntries.Count);
            // any kind other than a singleton is registered as a transient
            var onDemand = entries.Single(c => c.TypeName == typeof(OnDemandService).FullName);
            Assert.Empty(onDemand.SingletonEntries);
            Assert.Equal(SupportedContainers.RuntimeEngine, onDemand.TransientEntries.Single().SupportedContainers);
        }

        [Fact]
        public void ServiceLibraryReadsKindAndContainersSetByName()
        {
            var entry = Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(NamedArgumentService))).AssemblyEntries.Single().ClassEntries.Single();

            var first = entry.TransientEntries.Single();
            Assert.Equal(typeof(IFirst).FullName, first.TypeName);
            Assert.Equal(SupportedContainers.All, first.SupportedContainers);
            Assert.Equal(SupportedContainers.Designer, entry.SingletonEntries.Single(e => e.TypeName == typeof(ISecond).FullName).SupportedContainers);
            var third = entry.SingletonEntries.Single(e => e.TypeName == typeof(IThird).FullName);
            Assert.Equal(SupportedContainers.Recording, third.SupportedContainers);
            Assert.Equal(ServicePromotionMode.Promote, third.PromotionMode);
        }

        [Fact]
        public void ServiceLibrarySkipsAssembliesNotMarkedAsServiceAssemblies()
        {
            Assert.Empty(Creator().CreateLibraryForAssembly(new AssemblyView(false, typeof(SampleService))).AssemblyEntries);
            Assert.Empty(Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(CoreServicesTests))).AssemblyEntries);
            Assert.Throws<ArgumentNullException>(() => Creator().CreateLibraryForAssembly((IReflectionOnlyAssembly)null));
        }

        public enum Sample
        {
            [Description("Described value")]
            Described,
            Plain
        }

        [Fact]
        public void EnumServiceReadsDescriptionsAndAttributes()
        {
            var service = new EnumService();
            Assert.Equal("Described value", service.GetDescription(Sample.Described));
            Assert.Equal("Plain", service.GetDescription(Sample.Plain));
            Assert.Equal("Described value", service.GetAttribute<Sample, DescriptionAttribute>(Sample.Described).Description);
            Assert.Null(service.GetAttribute<Sample, DescriptionAttribute>(Sample.Plain));
            Assert.Throws<ArgumentNullException>(() => service.GetDescription(null));
        }

        [Fact]
        public void DataProtectionRoundTripsAndPassesNull()
        {
            var service = new DataProtectionService();
            var protectedText = service.Protect("robot user", false);
            Assert.NotEqual("robot user", protectedText);
            Assert.Equal("robot user", service.Unprotect(protectedText, false));
            Assert.Null(service.Protect(null, false));
            Assert.Equal(string.Empty, service.Unprotect(string.Empty, false));
        }
    }
}
