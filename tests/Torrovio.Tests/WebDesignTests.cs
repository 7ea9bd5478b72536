using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Design.TableDesign;
using Xunit;

namespace Torrovio.Tests
{
    public class WebDesignTests
    {
        // The page's table as the designer reads it (rows of cells), parsed from HTML made for the test.
        private static IHtmlTable Parse(string html) => WebTablesTests.Parse(html);

        // The table designer's undo controller is internal to the library: driven here through reflection.
        private sealed class Undo
        {
            private static readonly Type ControllerType = typeof(TableDesignSavePointDetails).Assembly.GetType(
                "RaltaRix.Adapters.Web.Design.TableDesign.TableDesignUndoController", true);
            private readonly object mController = Activator.CreateInstance(ControllerType);

            public TableDesignSavePointDetails Loaded;

            public Undo()
            {
                EventInfo loaded = ControllerType.GetEvent("TableSchemaSavePointLoaded");
                loaded.AddEventHandler(mController, Delegate.CreateDelegate(loaded.EventHandlerType, this,
                    typeof(Undo).GetMethod(nameof(OnLoaded), BindingFlags.NonPublic | BindingFlags.Instance)));
            }

            private void OnLoaded(object sender, EventArgs e) =>
                Loaded = (TableDesignSavePointDetails)e.GetType().GetProperty("SavePointDetails").GetValue(e);

            public object Call(string name, params object[] args)
            {
                try { return ControllerType.GetMethod(name).Invoke(mController, args); }
                catch (TargetInvocationException ex) { throw ex.InnerException; }
            }

            public bool Is(string property) => (bool)ControllerType.GetProperty(property).GetValue(mController);
        }

        private const string OrderTable =
            "<table><tr><th>Item</th><th>Price</th></tr><tr><td>Pen</td><td>2</td></tr><tr><td>Total</td><td>2</td></tr></table>";

        // The designer's step: a row of match cells defined on a table row, and the row matched to it.
        private static TableSchemaRow DefineMatchRow(TableSchema schema, TableMatchCache cache, int rowIndex, params string[] texts)
        {
            var row = new TableSchemaRow();
            for (int i = 0; i < texts.Length; i++)
                row.MatchCells.Add(new TableSchemaMatchCell { Column = i, Name = texts[i], ExpectedText = texts[i], ParentSchemaPartId = row.Id });
            schema.Layout.Add(row);
            cache.GetRow(rowIndex).Match(row);
            return row;
        }

        [Fact]
        public void UndoAndRedoBringBackTheSchemaAndMatchesOfEachSavePoint()
        {
            var schema = new TableSchema("Order");
            var cache = new TableMatchCache(Parse(OrderTable));
            var undo = new Undo();

            undo.Call("SetRevertPoint", null, cache, schema);
            Assert.False(undo.Is("CanUndo"));

            TableSchemaRow header = DefineMatchRow(schema, cache, 0, "Item", "Price");
            undo.Call("SaveUndoPoint", null, cache, schema, false);
            DefineMatchRow(schema, cache, 2, "Total");
            undo.Call("SaveUndoPoint", null, cache, schema, false);

            undo.Call("Undo");
            // the header only, in the save point's own copy of the schema, which the copied cache points at
            var part = Assert.Single(undo.Loaded.Schema.Layout);
            Assert.Equal(header.Id, part.Id);
            Assert.NotSame(header, part);
            Assert.Same(part, undo.Loaded.MatchCache.GetRow(0).Schema);
            Assert.False(undo.Loaded.MatchCache.GetRow(2).Matched);
            Assert.Equal("Price", undo.Loaded.MatchCache.GetCell(0, 1).Schema.Name);
            Assert.Equal("Pen", undo.Loaded.MatchCache.GetCell(1, 0).InnerText);

            undo.Call("Undo");
            Assert.Empty(undo.Loaded.Schema.Layout);
            Assert.False(undo.Loaded.MatchCache.GetRow(0).Matched);
            Assert.False(undo.Is("CanUndo"));

            undo.Call("Redo");
            undo.Call("Redo");
            Assert.Equal(2, undo.Loaded.Schema.Layout.Count);
            Assert.Same(undo.Loaded.Schema.Layout[1], undo.Loaded.MatchCache.GetRow(2).Schema);
            Assert.False(undo.Is("CanRedo"));
        }

        [Fact]
        public void RollBackReturnsToTheLastRollBackPointAndANewSavePointDropsTheRedos()
        {
            var schema = new TableSchema("Order");
            var cache = new TableMatchCache(Parse(OrderTable));
            var undo = new Undo();

            undo.Call("SetRevertPoint", null, cache, schema);
            Assert.False(undo.Is("CanRollBack"));
            DefineMatchRow(schema, cache, 0, "Item", "Price");
            undo.Call("SaveUndoPoint", null, cache, schema, true);
            DefineMatchRow(schema, cache, 1, "Pen");
            undo.Call("SaveUndoPoint", null, cache, schema, false);
            DefineMatchRow(schema, cache, 2, "Total");
            undo.Call("SaveUndoPoint", null, cache, schema, false);
            Assert.True(undo.Is("CanRollBack"));

            undo.Call("RollBack");
            Assert.Single(undo.Loaded.Schema.Layout);
            Assert.True(undo.Loaded.RollBackPoint);
            Assert.True(undo.Is("CanRedo"));

            undo.Call("SaveUndoPoint", null, cache, schema, false);
            Assert.False(undo.Is("CanRedo"));
        }

        // Defining a table section marks the last save point as the one a roll back returns to.
        [Fact]
        public void SetRollBackPointMarksTheLastSavePointAndKeepsIt()
        {
            var schema = new TableSchema("Order");
            var cache = new TableMatchCache(Parse(OrderTable));
            var undo = new Undo();

            undo.Call("SetRevertPoint", null, cache, schema);
            DefineMatchRow(schema, cache, 0, "Item", "Price");
            undo.Call("SaveUndoPoint", null, cache, schema, false);
            undo.Call("SetRollBackPoint");
            DefineMatchRow(schema, cache, 2, "Total");
            undo.Call("SaveUndoPoint", null, cache, schema, false);

            undo.Call("RollBack");
            Assert.Single(undo.Loaded.Schema.Layout);
            Assert.True(undo.Loaded.RollBackPoint);
        }
    }
}
