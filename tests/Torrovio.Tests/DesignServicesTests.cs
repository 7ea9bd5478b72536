using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Moq;
using Newtonsoft.Json;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;
using Torrovio.Design.DynamicItems;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Query;
using Torrovio.Studio.Shared.Models;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Design services of the studio (Torrovio.Design): the query conditions a query builder saves and reads back,
    /// and the registry of alternative automations.
    /// </summary>
    public class DesignServicesTests
    {
        [Fact]
        public void QueryConditionsSavedAndReadBackKeepTheirKinds()
        {
            var model = new QueryConditionBuilderModel
            {
                Conditions = new ObservableCollection<IQueryCondition>
                {
                    new ControlQueryConditionModel { Id = 1, ControlId = "txtName", ControlName = "Name", Value = "Ann", IgnoreCase = false, Relationship = CompareOperator.IsEqualTo },
                    new LinqConditionModel { Id = 2, ExpectedValue = "x", Relationship = CompareOperator.IsNotNull },
                },
            };
            Assert.Equal("1 AND 2", model.DefaultConditionalExpression);

            var read = JsonConvert.DeserializeObject<QueryConditionBuilderModel>(JsonConvert.SerializeObject(model));

            var control = Assert.IsType<ControlQueryConditionModel>(read.Conditions[0]);
            Assert.Equal(new object[] { 1, "txtName", "Name", "Ann", false, CompareOperator.IsEqualTo },
                new object[] { control.Id, control.ControlId, control.ControlName, control.Value, control.IgnoreCase, control.Relationship });
            var linq = Assert.IsType<LinqConditionModel>(read.Conditions[1]);
            Assert.Equal(new object[] { 2, "x", CompareOperator.IsNotNull }, new object[] { linq.Id, linq.ExpectedValue, linq.Relationship });
        }

        [Fact]
        public void AlternativeAutomationsResolveOneStepAndUnknownIdsToThemselves()
        {
            var registry = new AlternativeAutomationRegistry();
            registry.Register("AltA", "A");
            registry.Register("AltB", "B");
            registry.Register("AltAltA", "AltA");

            Assert.Equal(new[] { "A", "B", "AltA", "C" }, new[] { "AltA", "AltB", "AltAltA", "C" }.Select(registry.ResolveRealId));

            registry.Unregister("AltA");
            Assert.False(registry.IsRegistered("AltA"));
            Assert.Equal("AltA", registry.ResolveRealId("AltA"));
            Assert.Throws<ArgumentNullException>(() => registry.Register(" ", "A"));
            Assert.Throws<ArgumentNullException>(() => registry.ResolveRealId(""));
        }

        [Fact]
        public void DependencyIsUsedWhileAHostOfTheAutomationStandsForOneOfItsMembers()
        {
            var dependencies = new List<DesignComponentDependency> { new DesignComponentDependency("App1", false), new DesignComponentDependency("App2", true) };
            var info = new Mock<IComponentInfo>();
            info.Setup(i => i.Dependencies).Returns(dependencies);
            var host = new Mock<IConnectableHost>();
            host.Setup(h => h.InstanceUniqueId).Returns(new ComponentIdentity("App1\\button1"));
            var container = new Mock<IContainer>();
            container.Setup(c => c.Components).Returns(new ComponentCollection(new IComponent[] { host.Object }));
            var automator = new Mock<IAutomator>();
            automator.Setup(a => a.ComponentInfo).Returns(info.Object);
            automator.Setup(a => a.Container).Returns(container.Object);
            automator.Setup(a => a.UniqueId).Returns(new ComponentIdentity("Main"));
            var service = new DependencyMaintenanceService(null, null);
            var removed = new List<ComponentIdentity>();
            service.DependencyRemoved += (s, e) => removed.Add(e.DesignComponentId);

            service.UpdateAllDependencyUsages(automator.Object);
            Assert.Equal(new[] { true, false }, dependencies.Select(d => d.IsUsed));
            Assert.False(service.UpdateDependencyUsage(new ComponentIdentity("App1"), automator.Object));

            // a new host of another component adds it as a used dependency; one of the automation itself does not
            service.UpdateNewComponentDependencyUsage(new ComponentIdentity("Rules\\rule1"), automator.Object);
            service.UpdateNewComponentDependencyUsage(new ComponentIdentity("Main\\label1"), automator.Object);
            Assert.Equal(new[] { "App1", "App2", "Rules" }, dependencies.Select(d => d.Id.ToString()));
            Assert.True(dependencies[2].IsUsed);

            service.RemoveDependency(new ComponentIdentity("App2"), automator.Object);
            service.RemoveDependency(new ComponentIdentity("Other"), automator.Object);
            Assert.Equal(new[] { "App1", "Rules" }, dependencies.Select(d => d.Id.ToString()));
            Assert.Equal(new[] { new ComponentIdentity("App2") }, removed);
        }

        [Fact]
        public void SaveLocationsSetFromTheOnesGetSaveLocationsGaveKeepTheCustomOnes()
        {
            var custom = new TemplateCustomConfig();
            custom.Items[TemplateItemType.CustomFile] = new TemplateConfigItem { SaveLocations = { @"C:\Mine" } };
            var loader = Mock.Of<ITemplateConfigLoaderService>(l => l.GetCustomConfig() == custom && l.GetDefaultConfig() == new TemplateDefaultConfig());
            var service = new TemplateConfigService(loader, Mock.Of<Torrovio.Shared.IEnvironmentVariableService>());

            service.SetSaveLocations(service.GetSaveLocations(TemplateItemType.CustomFile).Concat(new[] { @"C:\New" }), TemplateItemType.CustomFile);

            Assert.Equal(new[] { @"C:\Mine", @"C:\New" }, custom.Items[TemplateItemType.CustomFile].SaveLocations);
        }

        [Fact]
        public void ADynamicItemGivesThePropertyGridItsBrowsableParameters()
        {
            var url = TypeDescriptor.CreateProperty(typeof(System.ComponentModel.Component), "Url", typeof(string));
            var item = new DynamicItemObject(new System.ComponentModel.Component(), new[] { new DynamicItemParameter(url) { Description = "Test" }, new DynamicItemParameter(url) { Description = "Production" } });

            var shown = ((ICustomTypeDescriptor)item).GetProperties(new Attribute[] { BrowsableAttribute.Yes });

            Assert.Equal(new[] { "Test", "Production" }, shown.Cast<PropertyDescriptor>().Select(p => p.Name));
        }

        [Fact]
        public void AStandardTypeCopiedToANewTypeKeepsItsMembersAfterARestart()
        {
            object saved = null;
            StandardMembersService Start()
            {
                var standard = new StandardMembersConfig();
                standard.Types.Add(new StandardTypeConfig
                {
                    FullName = typeof(System.Windows.Forms.Control).FullName,
                    Properties = { new StandardPropertyConfig { Name = "Text" } },
                    Methods = { new StandardMethodConfig { Name = "Focus" } },
                });
                var configuration = new Mock<Torrovio.Shared.IConfigurationService>();
                configuration.Setup(c => c.Load(out standard)).Returns(true);
                var persistence = new Mock<Torrovio.Shared.IPersistenceService>();
                persistence.Setup(p => p.Save(It.IsAny<string>(), It.IsAny<object>())).Callback<string, object>((f, o) => saved = o).Returns(true);
                persistence.Setup(p => p.Load<StandardMembersConfig>(It.IsAny<string>())).Returns(() => (StandardMembersConfig)saved);
                var files = Mock.Of<Torrovio.Shared.IFileService>(f => f.FileExists(It.IsAny<string>()) == (saved != null));
                return new StandardMembersService(Mock.Of<Torrovio.Shared.ILogger>(), configuration.Object, persistence.Object,
                    Mock.Of<Torrovio.Shared.IConfigurationLocationService>(), files);
            }

            var first = Start();
            first.CopyType(typeof(System.Windows.Forms.Control), typeof(System.Windows.Forms.Button));
            first.AddProperty(typeof(System.Windows.Forms.Button), "FlatStyle");

            var restarted = Start();
            Assert.Equal(new[] { "Text", "FlatStyle" }, restarted.GetProperties(typeof(System.Windows.Forms.Button)).Select(p => p.Name));
            Assert.Equal(new[] { "Focus" }, restarted.GetMethods(typeof(System.Windows.Forms.Button)).Select(m => m.Name));
        }
    }
}
