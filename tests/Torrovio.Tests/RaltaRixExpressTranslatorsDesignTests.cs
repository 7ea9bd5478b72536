using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.ExpressTranslators;
using RaltaRix.ExpressTranslators.Design;
using RaltaRix.ExpressTranslators.Design.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.ExpressTranslators.Design;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixExpressTranslatorsDesignTests
    {
        [Fact]
        public void ATranslatorChosenFromTheStoreIsAddedToTheProjectAndFoundForItsNativeType() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.AddATranslatorFromTheStore));

        // A translator file in a store folder with no metadata beside it: the store reads its id and native type from its code.
        [Fact]
        public void AStoreTranslatorWithoutMetadataIsReadFromItsCode()
        {
            string store = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            try
            {
                File.WriteAllText(Path.Combine(store, "SuperGridConnector.cs"), "using RaltaRix.Adapters.ExpressTranslators; using RaltaRix.Adapters.Targets;\n" +
                    "namespace Vendor.Translators { [ExpressTranslator(\"vendor.supergrid\", \"1.2.0.0\")] [NativeType(\"Vendor.Controls.SuperGrid\", \"1.0\", \"3.0\")]\n" +
                    "public class SuperGridConnector : RaltaRix.ExpressTranslators.ExpressTargetBase, IControlTarget { } }");
                var translators = new ExpressTranslatorStore(Mock.Of<IExpressTranslatorDirectoryProvider>(d => d.GetExpressTranslatorDirectories() == new[] { store }));
                translators.Initialize();

                IExpressTranslatorEntry entry = Assert.Single(translators.GetMatchingEntries("Vendor.Controls.SuperGrid", new Version(2, 0)));
                Assert.Equal("vendor.supergrid", entry.Id);
                Assert.Equal("Vendor.Translators.SuperGridConnector", entry.Name);
                translators.Dispose();
            }
            finally
            {
                Directory.Delete(store, true);
            }
        }

        private static ReturnInfo Success(object value) =>
            new ReturnInfo { Status = ResultStatus.Success, ObjectInfo = ObjectInfoHelper.CreateObjectInfo(value) };

        [Fact]
        public void PropertyOfARemoteObjectIsListedEditedThroughItsParentHandleAndReadBack()
        {
            var control = new Mock<IExpressVirtualControlTarget>();
            control.As<IExpressTarget>().Setup(t => t.GetMembers("Demo.Grid", true, true, true)).Returns(new TypePrototypeSlim
            {
                Properties = new List<PropertyPrototypeSlim> { new PropertyPrototypeSlim { Name = "Width", TypeName = "System.Int32", CanRead = true, CanWrite = true } }
            });
            control.Setup(c => c.SetProperty(42UL, "Width", It.Is<ObjectInfo>(o => (int)o.Value == 7))).Returns(Success(null));
            control.Setup(c => c.GetProperty(42UL, "Width")).Returns(Success(7));

            var grid = new TranslatorObjectPropertyGrid();
            var root = new TranslatorObjectNode(grid, null, "grid", control.Object, "Demo.Grid",
                new ObjectInfo { TypeName = "Demo.Grid", Handle = 42, IsReference = true }, true);
            var width = new TranslatorObjectNode(grid, root, "Width", control.Object, "System.Int32", ObjectInfoHelper.CreateObjectInfo(5), true);

            Assert.True(root.IsExpandable);
            Assert.False(root.CanModify);
            Assert.Equal("<Ref>", root.Value);
            Assert.Equal("Width", Assert.Single(root.Properties).Name);
            Assert.True(width.CanModify);
            Assert.Equal(5, width.Value);

            width.Value = 7;

            Assert.Equal(7, width.Value);
            control.Verify(c => c.SetProperty(42UL, "Width", It.IsAny<ObjectInfo>()), Times.Once());
        }

        [Fact]
        public void NullValueIsShownAndNotExpandedAndAReferenceIsNeverModifiable()
        {
            var control = new Mock<IExpressVirtualControlTarget>();
            var grid = new TranslatorObjectPropertyGrid();
            var empty = new TranslatorObjectNode(grid, null, "Tag", control.Object, "System.Object", ObjectInfoHelper.CreateObjectInfo(null, typeof(object)), true);
            var reference = new TranslatorObjectNode(grid, null, "Font", control.Object, "System.Drawing.Font",
                new ObjectInfo { TypeName = "System.Drawing.Font", Handle = 3, IsReference = true }, true);

            Assert.Equal("<Null>", empty.Value);
            Assert.False(empty.IsExpandable);
            Assert.False(reference.CanModify);
            Assert.Equal(3UL, reference.RemoteHandle);
        }
    }

    internal partial class StudioStart
    {
        private const string NativeGrid = "Vendor.Controls.SuperGrid";

        // The Studio with a store folder (the user's configuration names it) holding one translator for a native type, written
        // as the store reads it: its code and the metadata beside it. A control of that type has no translator in the project:
        // the store's, chosen, is added to the project's UI connectors, where the express translator service then finds it.
        public void AddATranslatorFromTheStore()
        {
            string store = Path.Combine(mTemp, "store");
            Directory.CreateDirectory(store);
            string code = Path.Combine(store, "SuperGridConnector.cs");
            File.WriteAllText(code, "using RaltaRix.Adapters.ExpressTranslators; using RaltaRix.Adapters.Targets;\n" +
                "namespace Vendor.Translators { [NativeType(\"" + NativeGrid + "\", \"1.0\", \"3.0\")] public class SuperGridConnector : RaltaRix.ExpressTranslators.ExpressTargetBase, IControlTarget { } }");
            var metadata = new ExpressTranslatorMetadata { Id = "vendor.supergrid", Version = "1.2.0.0", Author = "tests", ControlTargetTypeName = "IControlTarget" };
            metadata.SupportedTypes.Add(new SupportedTypeInfo(NativeGrid, "1.0", "3.0"));
            ExpressTranslatorMetadataHelper.WriteMetadata(metadata, code + ExpressTranslatorConsts.CODE_METADATA_EXTENSION);
            string userConfig = mContainer.GetInstance<IConfigurationService>().GetUserPath<ExpressTranslatorConfigModel>();
            Directory.CreateDirectory(Path.GetDirectoryName(userConfig));
            File.WriteAllText(userConfig, "{\"" + ExpressTranslatorConfigModel.ROBOTICS_CONFIG + "\":{\"SearchDirectories\":[" + Newtonsoft.Json.JsonConvert.ToString(store) + "]}}");

            // the studio's UI is updated through WPF's dispatcher (the new file's designer opens)
            mContainer.AddService(typeof(IApplicationUIService), Mock.Of<IApplicationUIService>());
            var main = OpenSampleProject(null, typeof(CodeViewType));
            // an adapter in a designer of the project: its site asks the designer's container, then the studio's
            var adapter = (Adapter)Add(Load(d => d.Initialize(main.Path), main.Id), typeof(StoreAdapter), "adapter1");
            var grid = new Mock<IExpressTarget>();
            grid.Setup(t => t.ExpressContainer).Returns(Mock.Of<IExpressContainer>(c => c.ReflectionSupported));
            grid.SetupProperty(t => t.NativeControlTypeName, NativeGrid);
            grid.SetupProperty(t => t.NativeControlVersion, new Version(2, 0));
            var designer = new StoreTargetDesigner();
            designer.Initialize(grid.Object);
            string connectors = Path.Combine(Path.GetDirectoryName(mContainer.GetInstance<Torrovio.Studio.Shared.IProjectInformationService>().ProjectPath), ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY);

            // the store's translator is chosen (the dialog's OK), but its file is gone: nothing is added, the designer stays
            File.Move(code, code + ".away");
            var answerer = new System.Windows.Forms.Timer { Interval = 100 };
            answerer.Tick += (s, e) => Application.OpenForms.OfType<ExpressTranslatorSelectionDialog>().ToList().ForEach(f => f.DialogResult = DialogResult.OK);
            answerer.Start();
            Assert.Same(designer, ExpressTargetDesignerHelper.LoadExpressTranslatorFromStore(designer, adapter));
            answerer.Stop();
            Assert.False(Directory.Exists(connectors));
            File.Move(code + ".away", code);

            // the store's entry, as the dialog gives it, to the creator: the translator's code and metadata are in the project
            var entry = adapter.Site.GetService<IExpressTranslatorStore>().GetMatchingEntries(NativeGrid, new Version(2, 0)).Single();
            adapter.Site.GetService<IExpressTranslatorCreator>().CreateTranslatorFromStore(entry);
            string added = Path.Combine(connectors, "SuperGridConnector.cs");
            Assert.Equal(new[] { added }, mContainer.GetInstance<IExpressTranslatorProjectHelper>().GetExpressTranslatorFiles());
            Assert.Equal(File.ReadAllText(code), File.ReadAllText(added));
            Assert.Equal("vendor.supergrid", ExpressTranslatorMetadataHelper.ReadMetadata(added + ExpressTranslatorConsts.CODE_METADATA_EXTENSION).Id);

            // as LoadExpressTranslatorFromStore asks next: the express translator service compiles the project's connector and
            // gives it for the control's native type and version (the helper's lookup above had found none)
            Type targetType;
            Assert.True(adapter.Site.GetService<IExpressTranslatorService>().TryGetTargetType(grid.Object.ExpressContainer, NativeGrid, "2.0", out targetType));
            Assert.Equal("Vendor.Translators.SuperGridConnector", targetType.FullName);
        }

        // the C# code's designer view (the scripting designer's ScriptCodeView) is WPF: its file type
        [DesignerView(900, ".cs", KnownFileType.Code, XmlDesignerFile = false, DragDropSupport = DragDropSupport.None)]
        private class CodeViewType
        {
        }

        private sealed class StoreAdapter : Adapter
        {
            public override System.Collections.ICollection GetTargets(IControl control) => new ITarget[0];
        }

        private sealed class StoreTargetDesigner : InterrogationTargetDesigner
        {
            public override Type GetControlType() => typeof(global::RaltaRix.Adapters.Controls.Control);
            public override IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point pt, string mode) => this;
            public override void FlashHighlight() { }
            protected override bool AllowSelection(string mode) => true;
            protected override void Invert() { }
            public override IControl InvokeCreateControl() => null;
            public override bool ReplaceControl(IControl control) => false;
        }
    }
}
