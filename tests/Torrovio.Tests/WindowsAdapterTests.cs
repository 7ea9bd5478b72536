using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class WindowsAdapterTests
    {
        private sealed class Environment : ITargetEnvironmentService
        {
            public TargetEnvironment Value;
            public TargetEnvironment GetTargetEnvironment() => Value;
        }

        private sealed class Context : ITypeDescriptorContext
        {
            public object Instance { get; set; }
            public IContainer Container => null;
            public PropertyDescriptor PropertyDescriptor => null;
            public object GetService(Type serviceType) => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
        }

        private static WindowsProcessStartMethod[] Offered(TargetEnvironment? environment)
        {
            var component = new System.ComponentModel.Component();
            if (environment != null)
            {
                var services = new ServiceContainer();
                services.AddService(typeof(ITargetEnvironmentService), new Environment { Value = environment.Value });
                var container = new System.ComponentModel.Container();
                container.Add(component);
                component.Site = new SiteWithServices(component.Site, services);
            }
            var converter = TypeDescriptor.GetConverter(typeof(WindowsProcessStartMethod));
            return converter.GetStandardValues(new Context { Instance = component }).Cast<WindowsProcessStartMethod>().ToArray();
        }

        private sealed class SiteWithServices : ISite
        {
            private readonly ISite mInner;
            private readonly IServiceProvider mServices;
            public SiteWithServices(ISite inner, IServiceProvider services) { mInner = inner; mServices = services; }
            public IComponent Component => mInner.Component;
            public IContainer Container => mInner.Container;
            public bool DesignMode => false;
            public string Name { get => mInner.Name; set => mInner.Name = value; }
            public object GetService(Type serviceType) => mServices.GetService(serviceType) ?? mInner.GetService(serviceType);
        }

        [Fact]
        public void StartMethodsOfferedAreThoseTheTargetEnvironmentSupports()
        {
            Assert.Equal(new[] { WindowsProcessStartMethod.Start }, Offered(TargetEnvironment.Web));
            Assert.Equal(3, Offered(TargetEnvironment.Server).Length);
            Assert.Empty(Offered(TargetEnvironment.Runtime));
            // Without an environment service every method is offered.
            Assert.Equal(3, Offered(null).Length);
        }
    }
}
