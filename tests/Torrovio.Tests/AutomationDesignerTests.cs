using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Moq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using Torrovio.Automation.Design.Services;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The automation designer (Torrovio.Automation.Design's AutomationView and its AutomationViewModel, RaltaRix.Automation.Design's AutomationRootDesigner and its
    /// AutomationDesignerControl) as the studio joins it. The control and the view models do not load under Mono (the control
    /// holds WPF scroll bars, the view models WPF's Visibility): what they hand to the studio's services is run here, with a mock
    /// standing for the diagram (the automator's IAutomationView).
    /// </summary>
    public class AutomationDesignerTests
    {
        // Opening an automation registers its diagram with a new automation settings provider (AutomationViewModel on
        // InitializeLegacyDesignComponentView); closing it unregisters (Dispose): the diagram's place and zoom are kept for the
        // session and given to the diagram of the automation opened again, not to another automation's.
        [Fact]
        public void AReopenedAutomationsDiagramGetsBackItsPlaceAndZoom()
        {
            var settings = new WorkspaceSettingsManager(Mock.Of<IWorkspaceSettingsService>());
            var conversion = new TypeConversionService();
            var first = new Mock<IAutomationView>();
            first.Setup(v => v.GetDocPosition()).Returns(new PointF(120, 40));
            first.Setup(v => v.GetDocScale()).Returns(0.75f);

            var opened = new AutomationSettingsProvider(settings, conversion);
            opened.Register("main-id", first.Object);
            first.Verify(v => v.UpdateDocPosition(It.IsAny<PointF>()), Times.Never);
            opened.Unregister();

            var again = new Mock<IAutomationView>();
            new AutomationSettingsProvider(settings, conversion).Register("main-id", again.Object);
            again.Verify(v => v.UpdateDocPosition(new PointF(120, 40)));
            again.Verify(v => v.UpdateDocScale(0.75f));

            var other = new Mock<IAutomationView>();
            new AutomationSettingsProvider(settings, conversion).Register("test-id", other.Object);
            other.Verify(v => v.UpdateDocScale(It.IsAny<float>()), Times.Never);
        }

        // The designer control listens for option changes (IAutomationDesignerOptionsChangeNotifier, asked of the automator's
        // site with true) and reads the options (IAutomationDesignerOptionsService): the studio's container holds one singleton
        // for both, and options saved from the options dialog reach the open diagrams.
        [Fact]
        public void SavedDesignerOptionsReachTheAutomationDiagrams()
        {
            var entry = new ServiceLibraryCreator(null, null, null, null).CreateLibraryForAssembly(new OneTypeAssembly(typeof(AutomationDesignerOptionsService)))
                .AssemblyEntries.Single().ClassEntries.Single();
            Assert.Equal(new[] { typeof(IAutomationDesignerOptionsChangeNotifier).FullName, typeof(IAutomationDesignerOptionsService).FullName }.OrderBy(n => n),
                entry.SingletonEntries.Where(e => e.SupportedContainers.HasFlag(SupportedContainers.Studio)).Select(e => e.TypeName).OrderBy(n => n));

            var configuration = new Mock<IConfigurationService>();
            var options = new AutomationDesignerOptionsService(configuration.Object);
            int told = 0;
            ((IAutomationDesignerOptionsChangeNotifier)options).DesignerOptionsChanged += (s, e) => told++;
            var model = new AutomationDesignerOptionsModel { SnapToGrid = false };
            options.Save(model);
            configuration.Verify(c => c.Save(model));
            Assert.Equal(1, told);
        }

        private class OneTypeAssembly : IReflectionOnlyAssembly
        {
            private readonly Type mType;
            public OneTypeAssembly(Type type) { mType = type; }
            public string FullName => mType.Assembly.FullName;
            public AssemblyName GetName() => mType.Assembly.GetName();
            public IEnumerable<IReflectionOnlyType> GetTypes() => new[] { new TypeView(this, mType) };
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => typeof(T) == typeof(ServiceAssemblyAttribute);
        }
    }
}
