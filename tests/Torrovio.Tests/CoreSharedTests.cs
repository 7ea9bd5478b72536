using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Torrovio.Core.Shared.Validation;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared.Models;
using System.IO;
using Microsoft.Win32;
using Torrovio.Core.Shared.Extensions;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Behaviors;
using Torrovio.Core.UI.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Collections;
using Xunit;

namespace Torrovio.Tests
{
    public class CoreSharedTests
    {
        public class Item : BindableBase
        {
            private string mName;
            public bool LastSet;
            public string Name { get => mName; set => LastSet = SetProperty(ref mName, value); }
        }

        public class Editor : ModelBindableBase
        {
            public string Name { get; set; }

            public override bool Validate()
            {
                ClearErrors();
                if (ContainsErrors)
                {
                    RaiseErrors();
                    return false;
                }
                if (string.IsNullOrWhiteSpace(Name))
                {
                    RaiseError(nameof(Name), "Field is empty");
                    return false;
                }
                return base.Validate();
            }
        }

        [Fact]
        public void SetPropertyNotifiesOnlyWhenTheValueChanges()
        {
            var item = new Item();
            var changed = new List<string>();
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            item.Name = "a";
            Assert.True(item.LastSet);
            item.Name = "a";
            Assert.False(item.LastSet);

            Assert.Equal(new[] { "Name" }, changed);
        }

        [Fact]
        public void ErrorsAreRaisedPerPropertyAndClearedByValidation()
        {
            var editor = new Editor();
            var changedProperties = new List<string>();
            var messages = new List<ValidationEventArgs>();
            editor.ErrorsChanged += (s, e) => changedProperties.Add(e.PropertyName);
            editor.MessageReceived += (s, e) => messages.Add(e);

            Assert.False(editor.Validate());
            Assert.True(editor.HasErrors);
            Assert.Equal(new[] { "Field is empty" }, editor.GetErrors("Name").Cast<string>());
            Assert.Empty(editor.GetErrors("Other").Cast<string>());
            Assert.Contains("Name", changedProperties);
            Assert.Contains(messages, m => m.EventType == ValidationEventType.Error && m.ActionType == ValidationEventActionType.Add && m.PropertyName == "Name");

            editor.Name = "Start";
            Assert.True(editor.Validate());
            Assert.False(editor.HasErrors);
            Assert.Empty(editor.GetErrors("Name").Cast<string>());
            Assert.Equal(ValidationEventActionType.Reset, messages.Last().ActionType);
        }

        [Fact]
        public void ClearingOnePropertyKeepsTheOthersAndAClearedMessageReplacesTheOld()
        {
            var editor = new Editor();
            editor.RaiseError("A", "first");
            editor.RaiseError("B", "other");
            editor.RaiseError("A", "second", true);
            Assert.Equal(new[] { "second" }, editor.GetErrors("A").Cast<string>());

            editor.ClearErrors("A");
            Assert.Empty(editor.GetErrors("A").Cast<string>());
            Assert.True(editor.HasErrors);
            Assert.Equal(new[] { "other" }, editor.GetErrors("B").Cast<string>());
        }

        [Fact]
        public void ErrorsReportedByInputControlsFailValidationUntilTheControlClearsThem()
        {
            var editor = new Editor { Name = "Start" };
            editor.NotifyError("Delay", "Not a number");

            Assert.False(editor.Validate());
            Assert.Equal(new[] { "Not a number" }, editor.GetErrors("Delay").Cast<string>());

            editor.ClearError("Delay");
            Assert.False(editor.ContainsErrors);
            Assert.False(editor.HasErrors);
            Assert.True(editor.Validate());
        }

        [Fact]
        public void HexColorsRoundTripAndBadTextIsRefused()
        {
            var converter = new HexColorTypeConverter();

            Assert.Equal(Color.FromArgb(255, 0x12, 0xAB, 0xEF).ToArgb(), ((Color)converter.ConvertFromInvariantString("#12ABEF")).ToArgb());
            Assert.Equal("#12ABEF", converter.ConvertTo(Color.FromArgb(255, 0x12, 0xAB, 0xEF), typeof(string)));
            Assert.Equal("#8012ABEF", converter.ConvertTo(Color.FromArgb(0x80, 0x12, 0xAB, 0xEF), typeof(string)));
            Assert.Equal(0x80, ((Color)converter.ConvertFromInvariantString("#8012ABEF")).A);
            Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("#12AB"));
            Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("red"));
        }

        [Fact]
        public void LocatorFindsNothingUntilItKnowsTheContainer()
        {
            Assert.Null(ViewModelLocator.GetService(typeof(IComparable)));

            var container = new DIContainer();
            container.AddSingleton<IComparable>(() => "x");
            ViewModelLocator.Initialize(container);

            Assert.Equal("x", ViewModelLocator.GetService(typeof(IComparable)));
            Assert.Null(ViewModelLocator.GetService(typeof(IFormattable)));
        }
    }

    public class CoreSharedJobTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "CoreSharedJobTests_" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();

        public CoreSharedJobTests()
        {
            Directory.CreateDirectory(mFolder);
            mContainer.RegisterCoreServices();
            mContainer.ResolveDependencies();
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private class Archiver : IFileCompressionService
        {
            public readonly List<string> Archives = new List<string>();
            public void CreateArchive(string path, string fileName) { File.WriteAllText(fileName, path); Archives.Add(fileName); }
            public void ExtractArchive(string fileName, string path) => throw new NotSupportedException();
        }

        private class SessionProvider : ISystemSessionProvider
        {
            public event SessionSwitchEventHandler SessionChanged;
            public void Switch(SessionSwitchReason reason) => SessionChanged?.Invoke(this, new SessionSwitchEventArgs(reason));
        }

        private class AwareControl : IRdpSessionAwareControl
        {
            public bool RdpRemoteDisconnect { get; set; }
        }

        public class Node : Torrovio.Core.Shared.ViewModels.ModelBindableBase
        {
        }

        [Fact]
        public void BackupsAreNumberedInBackupsBesideTheDirectory()
        {
            var project = Directory.CreateDirectory(Path.Combine(mFolder, "proj")).FullName;
            var archiver = new Archiver();
            var service = new BackupService(mContainer.GetInstance<IDirectoryService>(), mContainer.GetInstance<IFileService>(), archiver);

            var first = service.Backup(project);
            var second = service.Backup(project, BackupOption.UpgradeBackup);

            Assert.Equal(Path.Combine(mFolder, "Backups", "proj_1.zip"), first);
            Assert.Equal(Path.Combine(mFolder, "Backups", "proj_2.zip"), second);
            Assert.Equal(new[] { first, second }, archiver.Archives);
        }

        [Fact]
        public void BackupsOfADirectoryWithADotInItsNameAreNumberedApart()
        {
            var project = Directory.CreateDirectory(Path.Combine(mFolder, "Sales.Robot")).FullName;
            var service = new BackupService(mContainer.GetInstance<IDirectoryService>(), mContainer.GetInstance<IFileService>(), new Archiver());

            Assert.Equal(Path.Combine(mFolder, "Backups", "Sales.Robot_1.zip"), service.Backup(project));
            Assert.Equal(Path.Combine(mFolder, "Backups", "Sales.Robot_2.zip"), service.Backup(project));
        }

        [Fact]
        public void TimestampedBackupsGoToTheDestinationAndMissingDirectoriesAreNotBackedUp()
        {
            var project = Directory.CreateDirectory(Path.Combine(mFolder, "proj")).FullName;
            var service = new BackupService(mContainer.GetInstance<IDirectoryService>(), mContainer.GetInstance<IFileService>(), new Archiver());

            var path = service.Backup(project, Path.Combine(mFolder, "out", "copy"), BackupOption.Timestamp);

            Assert.Matches(@"^\d{14}_copy\.zip$", Path.GetFileName(path));
            Assert.Equal(Path.Combine(mFolder, "out"), Path.GetDirectoryName(path));
            Assert.Null(service.Backup(Path.Combine(mFolder, "missing"), BackupOption.Number));
            Assert.Throws<ArgumentNullException>(() => service.Backup(""));
        }

        [Fact]
        public void ResourcesNeedInitializingAndKeepBinaryValuesAsText()
        {
            var serializer = mContainer.GetInstance<ISerializerService>();
            var helper = new ResourceHelper(serializer);
            Assert.Throws<ApplicationException>(() => helper.Get("a"));

            helper.Initialize(null);
            helper.Add("data", new byte[] { 1, 2, 3 });
            helper.Add("name", "value");
            helper.Add("name", null);

            Assert.Equal("AQID", helper.Get("data"));
            Assert.Equal(new byte[] { 1, 2, 3 }, helper.Get<byte[]>("data"));
            Assert.Null(helper.Get("name"));
            Assert.False(helper.Delete("name"));

            var restored = new ResourceHelper(serializer);
            restored.Initialize(serializer.Serialize(helper.Model));
            Assert.Equal(new byte[] { 1, 2, 3 }, restored.Get<byte[]>("data"));
        }

        [Fact]
        public void MessageBoxResultIsTheIndexOfTheClickedButton()
        {
            var model = new MessageBoxViewModel(new CommandFactory(null, null));
            var buttons = new[] { new MessageButtonInfo { Content = "Yes" }, new MessageButtonInfo { Content = "No" } };
            model.InitializeDialog(new MessageBoxOptions { Header = "h", Message = "m", Buttons = buttons, Type = MessageType.Question });

            Assert.Equal(-1, model.Result);
            model.ClickCommand.Execute(buttons[1]);

            Assert.Equal(1, model.Result);
            Assert.True(model.CloseWindow);
            Assert.Throws<ArgumentException>(() => model.InitializeDialog("text"));
        }

        [Fact]
        public void ProcessingIndicatorIsCenteredOnItsOwnerButNotBeforeItsLeftTopCorner()
        {
            var model = new ProcessingIndicatorViewModel(mContainer, new CommandFactory(null, null));
            model.InitializeDialog(new WindowSize { ScreenLeft = 100, ScreenTop = 50, Width = 700, Height = 80 });

            model.LoadedCommand.Execute(null);

            Assert.Equal(200, model.Left);
            Assert.Equal(50, model.Top);
            Assert.Throws<ArgumentException>(() => model.InitializeDialog(null));
        }

        [Fact]
        public void RemoteDisconnectIsToldToTheRegisteredControlsUntilTheSessionReconnects()
        {
            var provider = new SessionProvider();
            var monitor = new RdpSessionMonitor(provider);
            var registered = new AwareControl();
            var other = new AwareControl();
            monitor.RegisterControl(registered);
            monitor.RegisterControl(registered);
            Assert.Equal(1, monitor.Count);

            provider.Switch(SessionSwitchReason.RemoteDisconnect);
            Assert.True(registered.RdpRemoteDisconnect);
            Assert.False(other.RdpRemoteDisconnect);

            provider.Switch(SessionSwitchReason.SessionLock);
            Assert.True(registered.RdpRemoteDisconnect);

            provider.Switch(SessionSwitchReason.RemoteConnect);
            Assert.False(registered.RdpRemoteDisconnect);

            monitor.UnregisterControl(registered);
            provider.Switch(SessionSwitchReason.RemoteDisconnect);
            Assert.False(registered.RdpRemoteDisconnect);
            Assert.False(monitor.IsRegistered(registered));
        }

        [Fact]
        public void NavigationWrapsAroundAndSelectsTheCurrentItem()
        {
            var collection = new NavigatableCollection<Node>();
            collection.Move(NavigationDirection.Next);
            Assert.Null(collection.CurrentItem);

            var a = new Node();
            var b = new Node();
            collection.AddLast(a);
            collection.AddLast(b);

            collection.Move(NavigationDirection.Previous);
            Assert.Same(b, collection.CurrentItem);
            Assert.Equal(2, collection.CurrentIndex);

            collection.Move(NavigationDirection.Next);
            Assert.Same(a, collection.CurrentItem);
            Assert.Equal(1, collection.CurrentIndex);
            Assert.True(a.IsSelected && a.IsExpanded);
            Assert.False(b.IsSelected);
        }

        [Fact]
        public void TemplateClonesOwnTheirItemsAndTheSingleItemIsTheMainOne()
        {
            var item = new TemplateItemModel { Name = "launcher", Type = TemplateItemType.Launcher };
            item.Parameters.Add(new TemplateParameter { Name = "name", Value = "a", FileFilters = new[] { "*.x" } });
            var template = new TemplateModel();
            template.Items.Add(item);

            var clone = template.Clone();
            clone.Items[0].Parameters[0].Value = "b";
            clone.Items[0].Parameters[0].FileFilters[0] = "*.y";
            clone.Items.Add(new TemplateItemModel());

            Assert.Equal("a", item.Parameters[0].Value);
            Assert.Equal("*.x", item.Parameters[0].FileFilters[0]);
            Assert.Same(item, template.MainItem);
            Assert.Null(clone.MainItem);
        }

        [Fact]
        public void EditorsTreatStructsApartFromSimpleValuesAndOnlyTextAsSensitive()
        {
            Assert.True(typeof(int?).IsPrimitive());
            Assert.True(typeof(DateTime).IsPrimitive());
            Assert.False(typeof(DateTime).IsStruct());
            Assert.False(typeof(int?).IsStruct());
            Assert.True(typeof(System.Drawing.Point).IsStruct());
            Assert.True(typeof(string).SupportsSensitive());
            Assert.False(typeof(int).SupportsSensitive());
        }
    }
}
