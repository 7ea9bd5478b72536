using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using Moq;
using Newtonsoft.Json;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Toolbox.Models;
using Torrovio.Toolbox.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class ToolboxTests
    {
        // components of a user's project: two for the toolbox, one kept out of it, one scoped container
        public class OrderForm : System.ComponentModel.Component { }
        public class Invoice : System.ComponentModel.Component { }
        [ToolboxItem(false)]
        public class Hidden : System.ComponentModel.Component { }
        [ScopedContainer, ToolboxCategory(ToolboxCategoryFilter.Macro)]
        public class ScopedOrders : System.ComponentModel.Component { }

        /// <summary>The toolbox's item models hold WPF images: where WPF is missing (Mono) their types cannot load,
        /// and the facts about them are skipped.</summary>
        private static readonly string sWithoutWpf = Type.GetType("System.Windows.Media.ImageSource, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null
            ? "the toolbox's item models hold WPF's ImageSource; this runtime has no WPF" : null;

        public sealed class WpfFactAttribute : FactAttribute
        {
            public WpfFactAttribute() { Skip = sWithoutWpf; }
        }

        private readonly Assembly mProject = typeof(ToolboxTests).Assembly;
        private ToolboxLoaderService mLoader;
        private ToolboxCustomUpdateService mUpdate;
        private ToolboxService mToolbox;

        // the toolbox's services as the studio joins them (one custom toolbox, InstanceService); the toolbox configuration is the one the library ships,
        // the user's custom toolbox file does not exist yet, the project's assembly is the one the type resolution finds
        private void Toolbox()
        {
            var installed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolboxConfig.json");
            var settings = JsonConvert.DeserializeObject<ToolboxSettings>(File.ReadAllText(installed));
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out settings)).Returns(true);
            var types = new Mock<ITypeResolutionService>();
            types.Setup(t => t.GetAssembly(It.Is<AssemblyName>(n => n.Name == mProject.GetName().Name), false)).Returns(mProject);
            var logger = Mock.Of<ILogger>();

            var customLoader = new ToolboxCustomLoaderService(configuration.Object, null, null, null);
            mUpdate = new ToolboxCustomUpdateService(customLoader);
            mLoader = new ToolboxLoaderService(logger, configuration.Object, null, types.Object, new ToolboxItemHelperService(null), customLoader);
            mToolbox = new ToolboxService(logger, mLoader, types.Object, Mock.Of<IMemberService>(), null);
            // the toolbox opens (its custom categories load) before its manage window adds to it
            mLoader.GetModel(ToolboxCategoryFilter.UserComponent);
        }

        private ToolboxCategoryModel Category(ToolboxCategoryFilter filter, string name) =>
            mLoader.GetModel(filter).Categories.OfType<ToolboxCategoryModel>().SingleOrDefault(c => c.Name == name);

        private ComponentItemModel Item(Type type, string name) =>
            new ComponentItemModel { ComponentName = name, Type = type, Assembly = mProject.GetName().Name, AddToToolbox = true };

        [WpfFact]
        public void ProjectComponentsAddedToTheToolboxBecomeItemsThatCreateThem()
        {
            Toolbox();
            Assert.Empty(Category(ToolboxCategoryFilter.UserComponent, "User components").Items);
            ToolboxCustomEventArgs added = null;
            mUpdate.CustomToolboxItemsAdded += (s, e) => added = e;

            mUpdate.AddItems(new[] { Item(typeof(OrderForm), "Orders"), Item(typeof(Invoice), "Invoices") }, ToolboxCategoryFilter.UserComponent);

            Assert.Equal("User components", added.CategoryName);
            var items = Category(ToolboxCategoryFilter.UserComponent, "User components").Items.Cast<ToolboxItemModel>().ToList();
            Assert.Equal(new[] { "Orders", "Invoices" }, items.Select(i => i.DisplayName));
            Assert.Equal(new[] { typeof(OrderForm).FullName, typeof(Invoice).FullName }, items.Select(i => i.Type));
            Assert.True(mUpdate.IsCustomToolboxItem(items[0]));

            var toolboxItem = mToolbox.GetToolboxItem(items[1]);
            Assert.Equal(typeof(Invoice).FullName, toolboxItem.TypeName);
            Assert.Equal("Invoices", toolboxItem.DisplayName);
            Assert.True(toolboxItem.Locked);

            mUpdate.RemoveToolboxItem(items[0], "User components");
            Assert.Equal(new[] { "Invoices" }, Category(ToolboxCategoryFilter.UserComponent, "User components").Items.Cast<ToolboxItemModel>().Select(i => i.DisplayName));
        }

        [WpfFact]
        public void ADesignerSeesOnlyTheCategoriesOfItsFilter()
        {
            Toolbox();
            mUpdate.AddItems(new[] { Item(typeof(OrderForm), "Orders") }, ToolboxCategoryFilter.Forms);

            // a form's toolbox: its user controls, no user components or static members
            Assert.Equal(new[] { "User controls" }, mLoader.GetModel(ToolboxCategoryFilter.UserControl).Categories.Select(c => c.Name));
            Assert.Equal("Orders", Category(ToolboxCategoryFilter.UserControl, "User controls").Items.Cast<ToolboxItemModel>().Single().DisplayName);
            // a user component's toolbox: user components and static members
            Assert.Equal(new[] { "User components", "Static members" }, mLoader.GetModel(ToolboxCategoryFilter.UserComponent).Categories.Select(c => c.Name));
        }

        [WpfFact]
        public void AnItemWhoseComponentIsGoneOrUnknownIsRefused()
        {
            Toolbox();
            mUpdate.AddItems(new[] { Item(typeof(OrderForm), "Orders") }, ToolboxCategoryFilter.UserComponent);
            var item = Category(ToolboxCategoryFilter.UserComponent, "User components").Items.Cast<ToolboxItemModel>().Single();

            // the component's type is no longer in the project's assembly
            item.Type = "Project.Removed";
            var e = Assert.Throws<ApplicationException>(() => mToolbox.GetToolboxItem(item));
            Assert.Contains("Type 'Project.Removed'", e.Message);
            Assert.Contains("is not found", e.Message);

            // an item the custom toolbox does not hold cannot be removed from it
            Assert.Throws<ApplicationException>(() => mUpdate.RemoveToolboxItem(item, "User components"));
        }

        [Fact]
        public void OnlyPublicConcreteComponentsTheirAttributeLetInMakeToolboxItems()
        {
            var toolbox = new ToolboxService(Mock.Of<ILogger>(), null, null, null, null);

            Assert.Equal(typeof(OrderForm).FullName, toolbox.GetToolboxItem(typeof(OrderForm)).TypeName);
            Assert.Equal(typeof(Invoice).FullName, toolbox.GetToolboxItem(typeof(Invoice)).TypeName);
            Assert.Null(toolbox.GetToolboxItem(typeof(Hidden)));
            Assert.Null(toolbox.GetToolboxItem(typeof(string)));
            Assert.Throws<ArgumentNullException>(() => toolbox.GetToolboxItem((Type)null));
        }

        [Fact]
        public void AComponentsFilterIsItsCategoryOrUserComponentsOrItsScopedContainers()
        {
            var scoped = new Mock<IDesignComponent>();
            scoped.Setup(d => d.UniqueId).Returns(new ComponentIdentity("Method-1"));
            var plain = new Mock<IDesignComponent>();
            plain.Setup(d => d.UniqueId).Returns(new ComponentIdentity("Method-2"));
            var workspace = new Mock<IWorkspaceContainerService>();
            workspace.Setup(w => w.GetContainerFile("Method-1")).Returns(new FileInformation("Orders.tcont", "Orders-1", DesignerType.Design));
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.GetComponentType(It.Is<ComponentIdentity>(c => c.ToString() == "Orders-1"))).Returns(typeof(ScopedOrders));
            var qualification = new ToolboxCategoryQualificationService(workspace.Object, info.Object);

            // no category of its own: user components, or, inside a scoped container, that container's scope and categories
            Assert.Equal(ToolboxCategoryFilter.UserComponent, qualification.GetFilter(plain.Object));
            Assert.Equal(ToolboxCategoryFilter.ContainerScoped | ToolboxCategoryFilter.Macro, qualification.GetFilter(scoped.Object));
            Assert.Throws<ArgumentNullException>(() => qualification.GetFilter(null));
        }
    }
}
