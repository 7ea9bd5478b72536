using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Threading;
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.Controls.XML;
using RaltaRix.Interactions;
using RaltaRix.Interactions.Controls;
using Moq;
using ISite = System.ComponentModel.ISite;
using PropertyChangedEventArgs = RaltaRix.Interactions.Controls.PropertyChangedEventArgs;
using PropertyChangedEventHandler = RaltaRix.Interactions.Controls.PropertyChangedEventHandler;
using Torrovio.Exceptions;
using Xunit;

namespace Torrovio.Tests
{
    public class ControlsTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "ControlsTests_" + Guid.NewGuid().ToString("N"));

        public ControlsTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        // A table of an Int32 key "Id" (the first field, made key by the collection) and a string "Name".
        private static LookupTable MakeTable()
        {
            var table = new LookupTable();
            var id = new LookupField();
            table.Fields.Add(id);
            id.FieldName = "Id";
            id.Type = typeof(int).FullName;
            var name = new LookupField();
            table.Fields.Add(name);
            name.FieldName = "Name";
            return table;
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(mFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void LookupTableImportsACsvFileIntoItsKeyedColumns()
        {
            LookupTable table = MakeTable();
            string csv = WriteFile("a.csv", "\"Id\",\"Name\"\n\"1\",\"Alpha\"\n\"2\",\"Beta, Jr\"\n");

            table.ImportDelimitedFile(csv, LookupTable.Delimiters.comma, string.Empty, LookupTable.MappingMethod.colnumber, true, out string error);

            Assert.Null(error);
            DataTable data = table.GetTable();
            Assert.Equal(2, data.Rows.Count);
            Assert.Equal("Id", table.KeyField.FieldName);
            Assert.Equal("Beta, Jr", data.Rows.Find(2)["Name"]);
            Assert.IsType<int>(data.Rows[0]["Id"]);
            Assert.Contains("Name", table.TableSchema);
        }

        [Fact]
        public void LookupTableImportRefusesAFileThatDoesNotFitAndKeepsItsRows()
        {
            LookupTable table = MakeTable();
            string good = WriteFile("good.csv", "Name;Id\nAlpha;1\nBeta;2\n");
            table.ImportDelimitedFile(good, LookupTable.Delimiters.semicolon, null, LookupTable.MappingMethod.colname, true, out string error);
            Assert.Null(error);
            Assert.Equal("Beta", table.GetTable().Rows.Find(2)["Name"]);

            string tooMany = WriteFile("bad.csv", "3,Gamma\n4,Delta,extra\n");
            table.ImportDelimitedFile(tooMany, LookupTable.Delimiters.comma, null, LookupTable.MappingMethod.colnumber, false, out error);
            Assert.Contains("Line 2", error);

            string unknownColumn = WriteFile("names.csv", "Id,Colour\n5,Red\n");
            table.ImportDelimitedFile(unknownColumn, LookupTable.Delimiters.comma, null, LookupTable.MappingMethod.colname, true, out error);
            Assert.Contains("Colour", error);

            table.ImportDelimitedFile(good, LookupTable.Delimiters.comma, null, LookupTable.MappingMethod.colname, false, out error);
            Assert.NotNull(error);

            Assert.Equal(2, table.GetTable().Rows.Count);
        }

        [Fact]
        public void LookupTableEditorKeepsTheFieldsWhenTheDialogIsCancelled()
        {
            LookupTable table = MakeTable();
            var context = new Mock<System.ComponentModel.ITypeDescriptorContext>();
            context.Setup(c => c.Instance).Returns(table);
            var dialogs = new Mock<System.Windows.Forms.Design.IWindowsFormsEditorService>();
            // The user renames a field in the dialog, then presses Cancel.
            dialogs.Setup(d => d.ShowDialog(It.IsAny<System.Windows.Forms.Form>())).Returns((System.Windows.Forms.Form form) =>
            {
                var edited = (LookupFieldCollection)form.GetType().GetProperty("EditValue").GetValue(form);
                edited[0].FieldName = "Renamed";
                form.Show();
                ((System.Windows.Forms.Button)form.CancelButton).PerformClick();
                return System.Windows.Forms.DialogResult.Cancel;
            });
            var provider = new Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService))).Returns(dialogs.Object);
            provider.Setup(p => p.GetService(typeof(IComponentChangeService))).Returns(Mock.Of<IComponentChangeService>());

            new global::RaltaRix.Controls.Design.LookupTableEditor(typeof(LookupFieldCollection)).EditValue(context.Object, provider.Object, table.Fields);

            Assert.Equal(new[] { "Id", "Name" }, new[] { table.Fields[0].FieldName, table.Fields[1].FieldName });
        }

        [Fact]
        public void LookupFieldsKeepOneKeyAndRefuseADuplicateName()
        {
            var fields = new LookupFieldCollection(null);
            var first = new LookupField();
            var second = new LookupField();
            fields.Add(first);
            fields.Add(second);

            Assert.Equal("NewField1", first.FieldName);
            Assert.Equal("NewField2", second.FieldName);
            Assert.True(first.Key);
            Assert.False(second.Key);

            second.Key = true;
            Assert.False(first.Key);
            Assert.True(second.Key);

            Assert.Throws<BaseApplicationException>(() => second.FieldName = "NewField1");
            Assert.Equal("NewField2", second.FieldName);
        }

        // The XmlDocument component takes its complex type icon from the library when it is made.
        [Fact]
        public void AnXmlDocumentComponentIsMadeAndLoadsItsXml()
        {
            using (var document = new XmlDocumentComponent())
            {
                Assert.True(document.LoadXml("<order><item id=\"7\"/></order>"));
                Assert.True(document.GetFirstChild(out XmlElementComponent order));
                Assert.Equal("<order><item id=\"7\" /></order>", document.ToString());
            }
        }

        [Fact]
        public void NotesServiceSavesAndGetsNotesThroughTheInteractionHost()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(IExecutionTracker), new ExecutionTracker(null));
            var host = new InteractionHost(services);
            services.AddService(typeof(IInteractionHost), host);
            var notes = new NotesService(services);

            var saved = new List<SaveNotesCompletedEventArgs>();
            notes.SaveNotesCompleted += (s, e) => saved.Add(e);
            string json = null;
            var got = new ManualResetEvent(false);
            notes.GetNotesCompleted += (s, e) => { json = e.Result; got.Set(); };
            notes.OnGetNotes += (s, e) =>
            {
                e.NotesList.AddNote("first", DateTime.Now, "agent");
                e.NotesList.AddNote("second", DateTime.Now, "agent");
            };

            host.Start();
            try
            {
                var toSave = new List<Note> { new Note("one", DateTime.Now, "agent", "k1", false), new Note("two", DateTime.Now, "agent", "k2", true) };
                int transactionId = notes.SaveNotes("call-1", toSave);
                notes.SaveNotes("call-2", null);
                Assert.Equal(NotesStatus.NotRequested, notes.GetRequestNotesStatus("call-1"));
                notes.RequestNotes("call-1");

                Assert.True(got.WaitOne(10000));
                Assert.True(SpinWait.SpinUntil(() => notes.GetRequestNotesStatus("call-1") == NotesStatus.RetrievalComplete, 10000));
                Assert.Contains("first", json);
                Assert.Contains("second", json);

                // No client saves notes here: both come back unsaved; the call without notes is refused.
                SaveNotesCompletedEventArgs done = Assert.Single(saved);
                Assert.Equal("call-1", done.Key);
                Assert.Equal(transactionId, done.TransactionId);
                Assert.Equal(2, done.UnsavedNotes.Count);
                Assert.Empty(done.SavedNotes);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void GlobalDictionariesShareTheGlobalValuesAndRaiseTheirChanges()
        {
            var site = new Mock<ISite>();
            site.Setup(s => s.DesignMode).Returns(false);
            site.Setup(s => s.GetService(typeof(IGlobalDictionaryService))).Returns(new GlobalDictionaryService());
            var first = new GlobalDictionary { Site = site.Object };
            var second = new GlobalDictionary { Site = site.Object };
            first.OnDeserializationComplete(first);
            second.OnDeserializationComplete(second);

            first.GetInitialServicingEvent("OnStatusChanged", out object trigger, out System.Reflection.EventInfo fired, null);
            var changes = new List<PropertyChangedEventArgs>();
            fired.AddEventHandler(trigger, new PropertyChangedEventHandler((s, e) => changes.Add(e)));

            first.SetPropertyValue("Status", "open", null);
            Assert.Equal("open", second.GetPropertyValue("Status", null));
            second.SetPropertyValue("Status", "closed", null);

            Assert.Equal(2, changes.Count);
            Assert.Equal("open", changes[1].OldValue);
            Assert.Equal("closed", changes[1].NewValue);

            // one that is not sited refuses to start
            Assert.Throws<ApplicationException>(() => new GlobalDictionary().OnDeserializationComplete(null));
        }

        [Fact]
        public void ActivitiesRunWhenTheInteractionHostStartsThemAndHandBackTheirValues()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(IExecutionTracker), new ExecutionTracker(null));
            var host = new InteractionHost(services);
            services.AddService(typeof(IInteractionHost), host);
            var site = new Mock<ISite>();
            site.Setup(s => s.DesignMode).Returns(false);
            site.Setup(s => s.GetService(It.IsAny<Type>())).Returns((Type t) => services.GetService(t));

            var lookup = new Activity { Site = site.Object, ActivityName = "Lookup" };
            var greet = new Activity { Site = site.Object, ActivityName = "Greet" };
            lookup.OnDeserializationComplete(lookup);
            greet.OnDeserializationComplete(greet);
            int lookups = 0;
            lookup.ActivityStarted += (s, e) =>
            {
                lookups++;
                host.SetCurrentActivityValue("Lookup", "name", "Customer " + host.GetCurrentActivityValue<int>("Lookup", "id"));
            };
            greet.ActivityStarted += (s, e) => host.SetCurrentActivityValue("Greet", "text", "Hello " + e.InteractionKey);

            host.Start();
            try
            {
                host.StartActivityAndWait("Lookup", new Dictionary<string, object> { { "id", 7 } }, null, false, 10000, "Standard", out var found);
                ActivityWorkItem greeted = host.StartActivityAndWait("Greet", null, "call-9", false, 10000, "Standard", out var said);

                Assert.Equal("Customer 7", found["name"]);
                Assert.Equal("Hello call-9", said["text"]);
                Assert.False(greeted.Canceled);
                Assert.Equal(1, lookups);
            }
            finally
            {
                host.Stop();
            }

            // an activity whose site holds no interaction host refuses to start
            var bare = new Mock<ISite>();
            Assert.Throws<ApplicationException>(() => new Activity { Site = bare.Object, ActivityName = "Lookup" }.OnDeserializationComplete(null));
        }

        [Fact]
        public void BooleanExpressionBindsAndBeforeOrAndOrdersDatesAndDecimalLiteralsByValue()
        {
            Assert.True(new BooleanExpression("false and false or true", null).Evaluate());

            BooleanExpression.VariableCallback dates = name => new BooleanExpression.ExpressionValue(name == "a" ? new DateTime(2023, 12, 1) : new DateTime(2024, 2, 1));
            Assert.True(new BooleanExpression("a < b", dates).Evaluate());
            Assert.True(new BooleanExpression("a <= b", dates).Evaluate());
            Assert.False(new BooleanExpression("a > b", dates).Evaluate());

            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(new BooleanExpression("1.5 < 2", null).Evaluate());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SimpleLoopCountsDownToItsEndAndEndsOnAnEndItStepsOver()
        {
            Assert.Equal(10, Iterations(new SimpleLoop { Start = 10, End = 0, Increment = -1 }));
            Assert.Equal(4, Iterations(new SimpleLoop { Start = 0, End = 10, Increment = 3 }));
        }

        // The iterations a loop makes before it completes; -1 if it does not complete within 100 calls.
        private static int Iterations(SimpleLoop loop)
        {
            int iterations = 0;
            bool completed = false;
            loop.Iterate += (s, e) => iterations++;
            loop.Complete += (s, e) => completed = true;
            for (int i = 0; i < 100 && !completed; i++)
                loop.Loop();
            return completed ? iterations : -1;
        }

        [Fact]
        public void RestClientQueryStringFromItsParametersKeepsEachValueWhole()
        {
            var client = new RestClientBase();
            client.UriQueryParameters.Add(new RestClientBase.RESTClientParameter { Key = "q", Value = "a b&c=d" });
            client.UriQueryParameters.Add(new RestClientBase.RESTClientParameter { Key = "page", Value = "2" });

            Assert.Equal("q=a%20b%26c%3Dd&page=2", client.SetUriQueryWithParameters());
        }
    }
}
