using System;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms.Design;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Serialization.Wrappers;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using Moq;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Plugin.Services;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;

namespace Torrovio.Tests
{
    /// <summary>
    /// A small project in the product's own format, made with the product's classes: the project file
    /// (<c>.torrovioProject</c>, the workspace model the persistence service writes) and two automations
    /// (<c>.pAutomation</c>), each an Automator with its entry point built on a design surface, serialized
    /// by the legacy content serializer and saved by the persistence service, as the studio saves them.
    /// <see cref="TestAutomation"/> is a unit test (its entry point runs as one); <see cref="MainAutomation"/> is not.
    /// Runs on a display (xvfb-run): the design surface's selection service asks Windows Forms for the keys.
    /// </summary>
    public static class SampleProject
    {
        public const string Name = "SampleProject";
        public const string MainAutomation = "Main";
        public const string TestAutomation = "MainTest";
        public const string ProjectExtension = ".torrovioProject";
        public const string AutomationExtension = ".pAutomation";

        /// <summary>
        /// Creates the project in <paramref name="folder"/>/SampleProject and returns the project file's path. Its project
        /// file is made from the studio's default project template (<see cref="TemplateService"/>), so it holds a new
        /// project's settings (deployment version 1.0). Main also holds a component of each of <paramref name="mainComponents"/>.
        /// </summary>
        public static string Create(string folder, params Type[] mainComponents)
        {
            var container = NewContainer();
            var persistence = container.GetInstance<IPersistenceService>();

            var directory = Path.Combine(folder, Name);
            var projectFile = Path.Combine(directory, Name + ProjectExtension);
            // the project file is the studio's default project template's (the templates the build ships beside the tests), with an
            // id of its own, as a new project's
            var locations = Mock.Of<IConfigurationLocationService>(l => l.GetApplicationLocation() == AppDomain.CurrentDomain.BaseDirectory && l.GetUserLocation(ConfigurationLocation.ApplicationData) == folder);
            using (var templateService = new TemplateService(locations, container.GetInstance<IFileService>(), container.GetInstance<IDirectoryService>(), persistence, container, Mock.Of<ILogger>()))
            {
                var template = templateService.GetDefaultWorkspaceTemplate(TemplateType.Default);
                var project = persistence.Load<WorkspaceFileInfo>(Path.Combine(template.Path, template.MainItem.Path));
                project.Id = Guid.NewGuid().ToString();
                if (!persistence.Save(projectFile, project))
                {
                    throw new IOException("Project file not saved: " + projectFile);
                }
            }

            Save(container, persistence, Path.Combine(directory, MainAutomation + AutomationExtension), typeof(Automator), false, mainComponents);
            Save(container, persistence, Path.Combine(directory, TestAutomation + AutomationExtension), typeof(Automator), true);
            return projectFile;
        }

        private static DIContainer NewContainer()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            // The studio's designer shell, its WPF UI service and the sensitive-data index live in the studio,
            // which is not here: the container's do-nothing stand-ins answer for them.
            container.StubSingleton<IDesignerShell>();
            container.StubSingleton<IUIService>();
            container.StubSingleton<ISensitiveDataService>();
            container.AddSingleton<ITypeResolutionService>(() => new TypeResolutionService(container));
            return container;
        }

        // a design component of the type (an automation with its entry point and the components given), saved as the studio saves it
        private static void Save(DIContainer container, IPersistenceService persistence, string path, Type type, bool unitTest, params Type[] components)
        {
            using (var surface = new DesignSurface(container))
            {
                var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                var creator = new DesignerHostComponentCreator(container.GetInstance<ITypeResolutionService>(), host);

                var component = (IDesignComponent)creator.CreateComponent(type, Path.GetFileNameWithoutExtension(path));
                host.AddService(typeof(IDesignComponent), component);
                ((IPostInitialization)component).OnInitializationComplete(component);

                if (component is Automator)
                {
                    var entryPoint = (EntryPoint)creator.CreateComponent(typeof(EntryPoint), "entryPoint1");
                    entryPoint.UnitTest = unitTest;
                }
                foreach (var child in components)
                {
                    creator.CreateComponent(child, child.Name.ToLowerInvariant() + "1");
                }

                if (!persistence.Save(path, new LegacyContentSerializer().Serialize(component)))
                {
                    throw new IOException("Not saved: " + path);
                }
            }
        }
    }
}
