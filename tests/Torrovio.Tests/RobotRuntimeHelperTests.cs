using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.RobotInspector;
using RaltaRix.Serialization;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RobotRuntimeHelper.Models;
using Torrovio.RobotRuntimeHelper.Services;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The robot runtime helper, as an automation opens it through IRobotRuntimeHelperService: ShowForm reads the
    /// project on the helper's own thread, then builds its WPF window (which fails here, where WPF is missing, and is
    /// published); the window lists the automations found and runs one by name through the service's internal members,
    /// which these tests call as the window does.
    /// </summary>
    public class RobotRuntimeHelperTests
    {
        private delegate bool TryGetPath(string id, out string path);

        private readonly Dictionary<string, Tuple<IComponent, string>> mFiles = new Dictionary<string, Tuple<IComponent, string>>();
        private readonly Mock<IDIProvider> mProvider = new Mock<IDIProvider>();
        private readonly Mock<IRuntimeEvents> mRuntimeEvents = new Mock<IRuntimeEvents>();
        private readonly Mock<IProjectContentService> mProjectContent = new Mock<IProjectContentService>();
        private readonly Mock<IScopedAutomationHelper> mScopes = new Mock<IScopedAutomationHelper>();

        private T Add<T>(T component, string path) where T : IComponent
        {
            mFiles[((IDesignComponent)component).Id.ToString()] = Tuple.Create((IComponent)component, path);
            return component;
        }

        private Automator AddAutomation(string name, string path, bool external = false)
        {
            var automator = new Automator { Name = name, Id = NewId(), ComponentInfo = new ComponentInfo { IsExternal = external } };
            automator.RegisterEntryPoint(new EntryPoint());
            return Add(automator, path);
        }

        private static ComponentIdentity NewId() => new ComponentIdentity(Guid.NewGuid().ToString());

        private RobotRuntimeHelperService CreateHelper()
        {
            var index = new Mock<IComponentIndexService>();
            index.Setup(i => i.GetInstance(It.IsAny<ComponentIdentity>())).Returns((ComponentIdentity id) => mFiles.TryGetValue(id.ToString(), out var file) ? file.Item1 : null);
            mProjectContent.Setup(p => p.GetFileIds(true)).Returns(() => mFiles.Keys.ToList());
            string ignored;
            mProjectContent.Setup(p => p.TryGetPathById(It.IsAny<string>(), out ignored)).Returns(new TryGetPath((string id, out string path) =>
            {
                path = mFiles.TryGetValue(id, out var file) ? file.Item2 : null;
                return path != null;
            }));
            return new RobotRuntimeHelperService(mProvider.Object, mRuntimeEvents.Object, index.Object, mProjectContent.Object, mScopes.Object);
        }

        private static object Member(object instance, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var type = instance.GetType();
            return type.GetProperty(name, flags)?.GetValue(instance) ?? type.GetField(name, flags)?.GetValue(instance);
        }

        private static object Invoke(RobotRuntimeHelperService helper, string automationName, out string exitPoint, out Exception exception)
        {
            var arguments = new object[] { automationName, null, null, new object[0] };
            var result = typeof(RobotRuntimeHelperService).GetMethod("InvokeAutomation", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, arguments);
            exitPoint = (string)arguments[1];
            exception = (Exception)arguments[2];
            return result;
        }

        [Fact]
        public void ShowFormListsTheProjectsRunnableAutomationsAndAdaptersAndRunsAnAutomationByName()
        {
            AddAutomation("Run", "/p/Run.rta");
            Add(new Automator { Name = "NoEntryPoint", Id = NewId() }, "/p/NoEntryPoint.rta");
            Add(new TestExplorer { Name = "Tests", Id = NewId() }, "/p/Global/Tests.rtex");
            AddAutomation("GlobalTest", "/p/GLOBAL/GlobalTest.rta");
            var set = Add(new AutomatorSet { Name = "Set", Id = NewId() }, "/p/Set/Set.rts");
            var inner = AddAutomation("Inner", "/p/Set/Inner.rta");
            var shared = AddAutomation("Shared", "/p/Set/Shared.rta", external: true);
            mScopes.Setup(s => s.GetScopedAutomationIds(set, true)).Returns(new[] { inner.Id.ToString(), shared.Id.ToString() });
            var adapterId = NewId();
            var adapter = new Mock<IDesignComponent>();
            adapter.As<IRobotInspectorComponent>();
            adapter.Setup(a => a.Id).Returns(adapterId);
            adapter.Setup(a => a.UniqueId).Returns(adapterId);
            Add(adapter.Object, "/p/Notepad.rtapp");
            var helper = CreateHelper();

            helper.ShowForm();
            Assert.True(((Thread)Member(helper, "mFormThread")).Join(10000));

            // No entry point, under the test explorer's folder (any case) or private to a set: not listed;
            // an external automation of a set is listed under the set's name.
            var automations = ((IEnumerable)Member(helper, "Automations")).Cast<AutomationItemModel>().ToList();
            Assert.Equal(new[] { "Run", "Set.Shared" }, automations.Select(a => a.DisplayName));
            Assert.Same(adapter.Object, Assert.Single((IEnumerable)Member(helper, "Adapters")));
            Assert.Same(adapter.Object, typeof(RobotRuntimeHelperService).GetMethod("GetAdapter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, new object[] { adapterId }));

            // A run that fails comes back as its exception, with no result and no exit point.
            Assert.Null(Invoke(helper, "Run", out var exitPoint, out var exception));
            Assert.NotNull(exception);
            Assert.Null(exitPoint);

            // Names match exactly: an unknown one runs nothing and reports no error.
            Assert.Null(Invoke(helper, "run", out exitPoint, out exception));
            Assert.Null(exception);
        }

        [Fact]
        public void ShowFormStartsTheHelperAgainOnceItsThreadHasEnded()
        {
            AddAutomation("Run", "/p/Run.rta");
            var helper = CreateHelper();
            helper.ShowForm();
            var first = (Thread)Member(helper, "mFormThread");
            Assert.True(first.Join(10000));

            // here the window cannot be built, so the first thread has ended: the next show starts another
            helper.ShowForm();
            var second = (Thread)Member(helper, "mFormThread");
            Assert.NotSame(first, second);
            Assert.True(second.Join(10000));
        }

        [Fact]
        public void WhileTestingTheHelperNeitherReadsTheProjectNorOpens()
        {
            AddAutomation("Run", "/p/Run.rta");
            var status = new Mock<ITestStatusService>();
            status.Setup(s => s.GetStatus()).Returns(TestStatus.Testing);
            mProvider.Setup(p => p.TryGetInstance<ITestStatusService>()).Returns(status.Object);
            var helper = CreateHelper();

            helper.ShowForm();

            Assert.Null(Member(helper, "mFormThread"));
            mProjectContent.Verify(p => p.GetFileIds(It.IsAny<bool>()), Times.Never);
        }

        /// <summary>On Windows the Citrix message is a modal WPF message box, which would wait for a user.</summary>
        public sealed class WithoutWpfFactAttribute : FactAttribute
        {
            public WithoutWpfFactAttribute()
            {
                if (Type.GetType("System.Windows.MessageBox, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null)
                {
                    Skip = "shows a modal message box where WPF is present";
                }
            }
        }

        [WithoutWpfFact]
        public void InACitrixSessionTheHelperOnlyTellsItIsNotSupported()
        {
            AddAutomation("Run", "/p/Run.rta");
            mRuntimeEvents.Setup(e => e.ContextId).Returns("citrix-context");
            var helper = CreateHelper();

            // The message box is WPF's: here, where WPF is missing, showing it is what fails.
            Assert.IsType<System.IO.FileNotFoundException>(Record.Exception(() => helper.ShowForm()));

            Assert.Null(Member(helper, "mFormThread"));
            mProjectContent.Verify(p => p.GetFileIds(It.IsAny<bool>()), Times.Never);
        }
    }
}
