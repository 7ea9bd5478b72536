using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.Core.Services;
using Torrovio.Core.TypeManagement;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class CoreComponentServicesTests
    {
        private class ScopedHelper : IScopedAutomationHelper
        {
            public string Container;
            public string InstanceContainer;
            public System.Collections.Generic.IEnumerable<string> GetScopedAutomationIds(IComponent designComponent, bool includePrivate) => throw new NotSupportedException();
            public System.Collections.Generic.IEnumerable<string> GetScopedAutomationIds(string designComponentId, bool includePrivate) => throw new NotSupportedException();
            public bool IsScoped(string componentId) => IsScoped(componentId, out _);
            public bool IsScoped(string componentId, out string containerId)
            {
                containerId = componentId == "auto" ? Container : InstanceContainer;
                return containerId != null;
            }
        }

        public class Target : System.ComponentModel.Component
        {
            [AllowedExecution(AllowedExecutionType.Unscoped)] public void External() { }
            [AllowedExecution(AllowedExecutionType.AutomationSet)] public void InSet() { }
            [AllowedExecution(AllowedExecutionType.Application)] public void InApplication() { }
        }

        private static bool CanExecute(string member, string container, DesignComponentKind kind, string instanceContainer = null)
        {
            var helper = new ScopedHelper { Container = container, InstanceContainer = instanceContainer };
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.GetDesignComponentKind(It.IsAny<ComponentIdentity>())).Returns(kind);
            info.Setup(i => i.GetUniqueId(It.IsAny<IComponent>())).Returns(new ComponentIdentity("instance"));
            var evaluator = new ScopedExecutionEvaluator(helper, info.Object, new DIContainer());
            return evaluator.CanExecute("auto", typeof(Target), new Target(), typeof(Target).GetMethod(member));
        }

        [Fact]
        public void ScopedExecutionFollowsTheMembersAllowedExecution()
        {
            // an automation outside any container runs only unscoped members
            Assert.True(CanExecute(nameof(Target.External), null, DesignComponentKind.Automation));
            Assert.False(CanExecute(nameof(Target.InSet), null, DesignComponentKind.Automation));

            // inside an automation set: set members of the same set only
            Assert.False(CanExecute(nameof(Target.External), "set", DesignComponentKind.AutomationSet, "set"));
            Assert.True(CanExecute(nameof(Target.InSet), "set", DesignComponentKind.AutomationSet, "set"));
            Assert.False(CanExecute(nameof(Target.InSet), "set", DesignComponentKind.AutomationSet, "other"));
            Assert.False(CanExecute(nameof(Target.InSet), "set", DesignComponentKind.AutomationSet));
            Assert.False(CanExecute(nameof(Target.InApplication), "set", DesignComponentKind.AutomationSet, "set"));

            // inside an application
            Assert.True(CanExecute(nameof(Target.InApplication), "app", DesignComponentKind.Adapter, "app"));
            Assert.False(CanExecute(nameof(Target.InSet), "app", DesignComponentKind.Adapter, "app"));
        }

        public class Accessors
        {
            public int Get() => 0;
            public void Set(int value) { }
            public void Run() { }
        }

        private static AutomationMemberInfoService MemberInfo(string name, string method)
        {
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.GetName(It.IsAny<ComponentIdentity>())).Returns(name);
            var dictionary = new Mock<IComponentDictionaryService>();
            dictionary.Setup(d => d.GetDesignComponentNoStart(It.IsAny<ComponentIdentity>(), true)).Returns(new Mock<IDesignComponent>().Object);
            var reflector = new Mock<IReflectorService>();
            reflector.Setup(r => r.GetDynamicMethods(It.IsAny<object>())).Returns(new[] { typeof(Accessors).GetMethod(method) });
            return new AutomationMemberInfoService(new ScopedHelper(), info.Object, dictionary.Object, reflector.Object, null);
        }

        [Fact]
        public void ScopedPropertyAccessorsAreNamedAutomationsOfTheRightShape()
        {
            Assert.True(MemberInfo("Total_Get", nameof(Accessors.Get)).TryGetGetterInfo("auto", out var name, out var method));
            Assert.Equal("Total", name);
            Assert.Equal(nameof(Accessors.Get), method.Name);
            Assert.True(MemberInfo("Total_set", nameof(Accessors.Set)).TryGetSetterInfo("auto", out name, out _));
            Assert.Equal("Total", name);

            Assert.False(MemberInfo("_Get", nameof(Accessors.Get)).TryGetGetterInfo("auto", out _, out _));
            Assert.False(MemberInfo("Total_Get", nameof(Accessors.Run)).TryGetGetterInfo("auto", out _, out _));
            Assert.False(MemberInfo("Total_Set", nameof(Accessors.Get)).TryGetSetterInfo("auto", out _, out _));
            Assert.False(MemberInfo("Total", nameof(Accessors.Get)).TryGetGetterInfo("auto", out _, out _));
        }

        public class BaseThing { public int Value { get; set; } }
        public class Thing : BaseThing
        {
            public new string Value { get; set; }
            public int Plain { get; set; }
            [MemberVisibility(MemberVisibilityLevel.Hidden)] public int Secret { get; set; }
            public int this[int index] => index;
        }

        [Fact]
        public void MemberPropertiesFollowTheHiddenIndexAndLowestFlags()
        {
            var attributes = new Mock<IAttributeDictionaryService>();
            attributes.Setup(a => a.GetCustomAttributes(It.IsAny<MemberInfo>(), It.IsAny<Type>(), It.IsAny<bool>()))
                .Returns((MemberInfo m, Type t, bool inherit) => m.GetCustomAttributes(inherit));
            var service = new MemberService(new ReflectorService(), null, attributes.Object, null, null, null, null, new DIContainer());

            var plain = service.GetProperties(typeof(Thing), MemberFlags.None, PropertyFlags.None).ToList();
            Assert.Equal(new[] { "Plain", "Value" }, plain.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(typeof(Thing), plain.Single(p => p.Name == "Value").DeclaringType);

            var all = service.GetProperties(typeof(Thing), MemberFlags.AlwaysHidden, PropertyFlags.Index | PropertyFlags.Lowest).ToList();
            Assert.Equal(new[] { "Item", "Plain", "Secret", "Value", "Value" }, all.Select(p => p.Name).OrderBy(n => n));
        }

        [Sensitive] public class SecretService { }
        public class OpenService { [Sensitive] public string Password { get; set; } public string Name { get; set; } }

        private static bool IsSensitiveService(Type instanceType, string member)
        {
            var host = new Mock<IConnectableHost>();
            host.Setup(h => h.IsHostingService()).Returns(true);
            host.Setup(h => h.InstanceType).Returns(instanceType);
            host.Setup(h => h.MemberInfo).Returns(instanceType.GetProperty(member ?? "Name"));
            var index = new Mock<IComponentIndexService>();
            index.Setup(i => i.GetInstance(It.Is<ComponentIdentity>(c => c.ToString() == "host"))).Returns(host.Object);
            return new SensitiveDataService(index.Object).IsSensitive(new ComponentIdentity("host"));
        }

        [Fact]
        public void ServiceConnectablesAreSensitiveByTheirTypeOrMember()
        {
            Assert.True(IsSensitiveService(typeof(SecretService), null));
            Assert.True(IsSensitiveService(typeof(OpenService), nameof(OpenService.Password)));
            Assert.False(IsSensitiveService(typeof(OpenService), nameof(OpenService.Name)));
            Assert.False(new SensitiveDataService(new Mock<IComponentIndexService>().Object).IsSensitive(new ComponentIdentity("unknown")));
        }

        [ScopedContainer] public class ScopedSet : System.ComponentModel.Component { }

        [Fact]
        public void ScopedAutomationsAreThoseInAScopedContainersFolder()
        {
            var types = new System.Collections.Generic.Dictionary<string, Type>
            {
                ["set"] = typeof(ScopedSet), ["pub"] = typeof(Automator), ["priv"] = typeof(Automator),
                ["form"] = typeof(System.ComponentModel.Component), ["free"] = typeof(Automator)
            };
            var content = new Mock<IProjectContentService>();
            content.Setup(c => c.GetFileIds(true)).Returns(types.Keys);
            var setPath = Path.Combine("p", "Set", "set.xml");
            content.Setup(c => c.TryGetPathById("set", out setPath)).Returns(true);
            content.Setup(c => c.GetIdsInDirectory(Path.Combine("p", "Set"), true)).Returns(new[] { "set", "pub", "priv", "form" });
            content.Setup(c => c.IsDesignComponent(It.IsAny<string>())).Returns(true);
            var helper = new Mock<IDesignComponentHelperService>();
            helper.Setup(h => h.GetDesignComponentType(It.IsAny<ComponentIdentity>(), true)).Returns((ComponentIdentity id, bool _) => types[id.ToString()]);
            var reader = new Mock<IComponentInfoReader>();
            reader.Setup(r => r.GetIsExternal(It.Is<ComponentIdentity>(id => id.ToString() == "pub"))).Returns(true);
            var scoped = new ScopedAutomationHelper(content.Object, helper.Object, reader.Object);

            Assert.Equal(new[] { "pub" }, scoped.GetScopedAutomationIds("set", false));
            Assert.Equal(new[] { "pub", "priv" }, scoped.GetScopedAutomationIds("set", true));
            Assert.True(scoped.IsScoped("priv\\button", out var container));
            Assert.Equal("set", container);
            Assert.True(scoped.IsScoped("form"));
            Assert.False(scoped.IsScoped("set"));
            Assert.False(scoped.IsScoped("free"));
        }

        public class Delayed : IDelayedInitialization, CoreServicesTests.IFirst
        {
            public static int Count;
            public void Initialize() { Count++; }
        }

        [Fact]
        public void DelayedServicesAreInitializedOnce()
        {
            var container = new DIContainer();
            container.AddSingleton<CoreServicesTests.IFirst, Delayed>();
            Delayed.Count = 0;
            var service = new DelayedInitializationService(container);
            service.InitializeServices();
            service.InitializeServices();
            Assert.Equal(1, Delayed.Count);
        }

        private class FixedVersionProductService : ProductService
        {
            public FixedVersionProductService(IContainerTypeService containerType)
                : base(new Torrovio.Core.Services.UpdaterService(), new EnumService(), new FileService(null), new DirectoryService(null), containerType) { }
            protected override Version GetFileVersion(string path) => new Version(1, 5);
        }

        [Fact]
        public void ProductVersionsComeFromTheInstalledProductsAndTheirCache()
        {
            var root = Path.Combine(Path.GetTempPath(), "core193-" + Guid.NewGuid().ToString("N"));
            var ocr = Directory.CreateDirectory(Path.Combine(root, "ocr")).FullName;
            var runtime = Directory.CreateDirectory(Path.Combine(root, "runtime")).FullName;
            File.WriteAllText(Path.Combine(ocr, "version.txt"), "3.1.0");
            File.WriteAllText(Path.Combine(runtime, "Torrovio.RobotRuntime.exe"), "");
            // 2.0 is still downloading (no version.ready): the highest ready cache version is 1.8
            Directory.CreateDirectory(Path.Combine(runtime, "Cache", "2.0.0.0"));
            Directory.CreateDirectory(Path.Combine(runtime, "Cache", "1.8"));
            File.WriteAllText(Path.Combine(runtime, "Cache", "1.8", "version.ready"), "");
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_OCR_Essentials", ocr);
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", runtime);
            try
            {
                var runtimeHost = new Mock<IContainerTypeService>();
                runtimeHost.Setup(c => c.GetContainerType()).Returns(ContainerType.Runtime);
                var versions = new FixedVersionProductService(runtimeHost.Object).GetProductVersions(true);

                Assert.Equal(new Version(3, 1, 0), versions["Torrovio Robotics OCR Essentials"]);
                Assert.Equal(new Version(1, 8), versions["Torrovio Robot Runtime R25"]);
                Assert.True(versions.ContainsKey("Torrovio Synchronization Engine"));
                Assert.Null(versions["Torrovio Synchronization Engine"]);
                Assert.False(versions.ContainsKey("Torrovio Robot Studio R25"));

                var studioHost = new Mock<IContainerTypeService>();
                studioHost.Setup(c => c.GetContainerType()).Returns(ContainerType.Studio);
                var studio = new FixedVersionProductService(studioHost.Object).GetProductVersions(false);
                Assert.False(studio.ContainsKey("Torrovio Robot Runtime R25"));
                Assert.False(studio.ContainsKey("Torrovio Synchronization Engine"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_OCR_Essentials", null);
                Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", null);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void RequiredProductsAreListedWhenAskedForAfterAListWithoutThem()
        {
            var host = new Mock<IContainerTypeService>();
            host.Setup(c => c.GetContainerType()).Returns(ContainerType.Runtime);
            var service = new FixedVersionProductService(host.Object);

            Assert.False(service.GetProductVersions(false).ContainsKey("Torrovio Synchronization Engine"));
            Assert.True(service.GetProductVersions(true).ContainsKey("Torrovio Synchronization Engine"));
        }

        public class Reader
        {
            public bool TryRead(string key, out int value) { value = key.Length; return true; }
        }

        // The prototype made from a method with an out parameter finds that method again.
        [Fact]
        public void MethodWithAnOutParameterIsFoundFromItsOwnPrototype()
        {
            MethodInfo method = typeof(Reader).GetMethod(nameof(Reader.TryRead));
            var prototype = new global::RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim(method);
            Assert.Equal(method, new MemberPrototypeService().GetMatchingMethod(typeof(Reader), prototype));
        }
    }
}
