using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Models;
using Torrovio.ObjectExplorer.Models;
using Torrovio.ObjectExplorer.Services;
using Torrovio.Options.Services;
using Torrovio.Options.ViewModels;
using Torrovio.PropertyViewer.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Services;
using Xunit;
using Forms = System.Windows.Forms;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio panels' logic that runs without WPF: the object explorer's categories of a form's components,
    /// the property viewer's components of a form, the recording options saved from the options page.
    /// </summary>
    public class StudioPanelsTests
    {
        // Object explorer: a form's controls go in the Controls category, its other components in Locals;
        // an application's factories in Factories.
        [ObjectExplorerControl(ControlType.Adapter, "factory")]
        private class FactoryControl : System.ComponentModel.Component
        {
        }

        [Fact]
        public void ObjectExplorer_PutsEachComponentOfAProjectInItsCategory()
        {
            var resolver = new ObjectExplorerCategoryResolver(null);

            Assert.Equal(CategoryType.Controls, resolver.GetWinFormCategoryType(typeof(Forms.Button)));
            Assert.Equal(CategoryType.Locals, resolver.GetWinFormCategoryType(typeof(Forms.Timer)));
            Assert.Equal(CategoryType.Factories, resolver.GetAdapterCategoryType(typeof(FactoryControl)));
            Assert.Equal(CategoryType.Controls, resolver.GetAdapterCategoryType(typeof(Forms.Button)));
            Assert.Throws<ArgumentNullException>(() => resolver.GetWinFormCategoryType((Type)null));
        }

        // Property viewer: the form and each of its controls, by name, less a control marked not to be shown.
        [PropertyViewer(false)]
        private class HiddenControl : Forms.Control
        {
        }

        [Fact]
        public void PropertyViewer_ListsTheComponentsOfAForm()
        {
            using var container = new System.ComponentModel.Container();
            using var form = new Forms.Form();
            var ok = new Forms.Button();
            var name = new Forms.TextBox();
            var hidden = new HiddenControl();
            form.Controls.AddRange(new Forms.Control[] { ok, name, hidden });
            container.Add(form, "form1");
            container.Add(ok, "okButton");
            container.Add(name, "nameBox");
            container.Add(hidden, "hidden1");

            var model = new PropertyViewerLoaderService(new HierarchyHelperService()).GetModel(form);

            Assert.Equal(new[] { "form1", "nameBox", "okButton" }, model.Components.Select(c => c.DisplayName).OrderBy(n => n));
            Assert.Throws<ArgumentNullException>(() => new PropertyViewerLoaderService(new HierarchyHelperService()).GetModel(null));
        }

        // Options: the recording page shows the saved settings and saves the edited ones when the options are applied,
        // keeping the settings it does not show; a negative delay is refused and nothing is saved.
        private sealed class MemoryConfigurationService : IConfigurationService
        {
            public readonly Dictionary<Type, object> Saved = new Dictionary<Type, object>();

            public bool Save(object instance)
            {
                Saved[instance.GetType()] = instance;
                return true;
            }

            public bool Load<T>(out T instance) => Load(null, out _, out instance);
            public bool Load<T>(out string path, out T instance) => Load(null, out path, out instance);
            public bool Load<T>(string name, out T instance) => Load(name, out _, out instance);

            public bool Load<T>(string name, out string path, out T instance)
            {
                path = null;
                bool found = Saved.TryGetValue(typeof(T), out object value);
                instance = found ? (T)value : default;
                return found;
            }

            public string GetUserPath<T>() => null;
            public string GetUserPath() => null;
            public string GetBaseUserPath() => null;
        }

        [Fact]
        public void Options_SaveTheEditedRecordingSettings()
        {
            var configuration = new MemoryConfigurationService();
            configuration.Save(new RecordingSettings { RecordingHoverDelay = 2000, RecordingActionHoverDelay = 700, FlashHighlightDuringTest = true });
            var options = new OptionsService();
            var page = new RecordingOptionsViewModel(new RecordingOptionsLoaderService(configuration), options, new CommandFactory(null, null));

            page.Initialize();
            Assert.Equal(2000, page.RecordingOptions.RecordingHoverDelay);
            Assert.Equal(700, page.RecordingOptions.RecordingActionHoverDelay);

            page.RecordingOptions.RecordingHoverDelay = 3000;
            options.NotifyChanged();

            var saved = (RecordingSettings)configuration.Saved[typeof(RecordingSettings)];
            Assert.Equal(3000, saved.RecordingHoverDelay);
            Assert.Equal(700, saved.RecordingActionHoverDelay);
            Assert.True(saved.FlashHighlightDuringTest);

            page.RecordingOptions.RecordingActionHoverDelay = -1;
            options.NotifyChanged();

            Assert.Equal(700, ((RecordingSettings)configuration.Saved[typeof(RecordingSettings)]).RecordingActionHoverDelay);
            Assert.True(page.HasErrors);
        }
    }
}
