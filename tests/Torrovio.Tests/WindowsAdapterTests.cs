using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Models;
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

        private class FakeTarget : Target
        {
            public IntPtr Hwnd;
            public override ITarget ParentTarget => null;
            public override nint GetHandle() => Hwnd;
        }

        private sealed class FakeReplacer : FakeTarget, ITargetReplacer
        {
            public ITarget Replacement;
            public IntPtr ReplacementHwnd => Hwnd;
            public void OnReplacementCreated(ITarget target) => Replacement = target;
        }

        [Fact]
        public void ReplacementIsHandedToTheReplacerOfItsWindowWhicheverComesFirst()
        {
            var manager = new ReplacementTargetManager();
            manager.AddTypeToTrack("CefBrowser");

            // The replacer waits; a target of a tracked type for its window replaces it, one of another type does not.
            var waiting = new FakeReplacer { Hwnd = new IntPtr(10) };
            Assert.Null(manager.GetOrTrackReplacement(waiting));
            manager.OnTargetCreated(new FakeTarget { Hwnd = new IntPtr(10) }, "Other");
            Assert.Null(waiting.Replacement);
            var replacement = new FakeTarget { Hwnd = new IntPtr(10) };
            manager.OnTargetCreated(replacement, "cefbrowser");
            Assert.Same(replacement, waiting.Replacement);

            // A replacement created first is kept for the replacer that asks, once; a disposed one is forgotten.
            var early = new FakeTarget { Hwnd = new IntPtr(20) };
            manager.OnTargetCreated(early, "CefBrowser");
            Assert.Same(early, manager.GetOrTrackReplacement(new FakeReplacer { Hwnd = new IntPtr(20) }));
            var gone = new FakeTarget { Hwnd = new IntPtr(30) };
            manager.OnTargetCreated(gone, "CefBrowser");
            gone.Dispose();
            Assert.Null(manager.GetOrTrackReplacement(new FakeReplacer { Hwnd = new IntPtr(30) }));
        }

        [Fact]
        public void StartupConfigTakesTheSeenTitleAndClassAndComparesRuleByRule()
        {
            var model = new ProcessIdentifierModel { Enabled = true, ExePath = "emu.exe" };
            model.MatchRules.Add(new ProcessIdentifierMatchRule("Window Title", new TextMatchData { Text = "old" }));
            model.MatchRules.Add(new ProcessIdentifierMatchRule("Other", new TextMatchData { Text = "kept" }));

            model.ReplaceMatchRules("Session A", "PCSWS");

            Assert.Equal(new[] { "Window Title", "Other", "Class Name" }, model.MatchRules.Select(r => r.Name).ToArray());
            Assert.Equal(new[] { "Session A", "kept", "PCSWS" }, model.MatchRules.Select(r => r.TextMatchData.Text).ToArray());

            var copy = new ProcessIdentifierModel { Enabled = true, ExePath = "emu.exe" };
            copy.ReplaceMatchRules("Session A", "PCSWS");
            Assert.False(model.IsEqual(copy));
            copy.MatchRules.Insert(1, new ProcessIdentifierMatchRule("Other", new TextMatchData { Text = "kept" }));
            Assert.True(model.IsEqual(copy));
            copy.MatchRules[2].TextMatchData.Text = "Other class";
            Assert.False(model.IsEqual(copy));
        }

        [Fact]
        public void CodePageIsReadByItsLeadingNumberAndNoneShowsEmpty()
        {
            var converter = new CodePageConverter();
            Assert.Equal(1252, converter.ConvertFrom("1252 - Western European (Windows)"));
            Assert.Equal(0, converter.ConvertFrom("  "));
            Assert.Equal(string.Empty, converter.ConvertTo(0, typeof(string)));
            Assert.StartsWith("65001", (string)converter.ConvertTo(65001, typeof(string)));
        }
    }
}
