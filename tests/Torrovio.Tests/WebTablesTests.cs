using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using Xunit;

namespace Torrovio.Tests
{
    public class WebTablesTests
    {
        // The page's table as the schema matcher reads it (rows of cells), parsed from HTML made for the test.
        // the table designer's save points copy the match cache: these serialize, like the designer's own DOM wrappers
        [Serializable] private sealed class Items : List<object>, IIndexedCollection { }
        [Serializable] private sealed class Table : IHtmlTable { public IIndexedCollection Rows { get; } = new Items(); }
        [Serializable] private sealed class Row : IHtmlTableRow { public IIndexedCollection Cells { get; } = new Items(); }
        [Serializable] private sealed class Cell : IHtmlTableCell
        {
            public int Index { get; set; }
            public int ColumnSpan { get; set; }
            public int RowSpan { get; set; }
            public string TagName { get; set; }
            public string InnerText { get; set; }
        }

        internal static IHtmlTable Parse(string html)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            var table = new Table();
            foreach (var tr in doc.DocumentNode.SelectNodes("//tr"))
            {
                var row = new Row();
                foreach (var td in tr.ChildNodes.Where(e => e.Name == "td" || e.Name == "th"))
                    ((Items)row.Cells).Add(new Cell
                    {
                        Index = row.Cells.Count, TagName = td.Name.ToUpper(), InnerText = td.InnerText,
                        ColumnSpan = td.GetAttributeValue("colspan", 1), RowSpan = td.GetAttributeValue("rowspan", 1),
                    });
                ((Items)table.Rows).Add(row);
            }
            return table;
        }

        private static TableSchemaRow MatchRow(params string[] texts)
        {
            var row = new TableSchemaRow();
            for (int i = 0; i < texts.Length; i++)
                row.MatchCells.Add(new TableSchemaMatchCell { Column = i, Name = texts[i], ExpectedText = texts[i] });
            return row;
        }

        // Header row, a repeatable section of item rows, a footer: the section ends where the footer is found ahead.
        private static TableSchema OrderSchema()
        {
            var itemRow = new TableSchemaRow();
            itemRow.DataCells.Add(new TableSchemaDataCell { Column = 0, Name = "Item" });
            itemRow.DataCells.Add(new TableSchemaDataCell { Column = 1, Name = "Price" });
            var items = new TableSchemaSection { Name = "Items", Repeatable = true };
            items.Layout.Add(itemRow);

            var schema = new TableSchema("Order");
            schema.Layout.Add(MatchRow("Item", "Price"));
            schema.Layout.Add(items);
            schema.Layout.Add(MatchRow("Total"));
            return schema;
        }

        [Fact]
        public void SchemaMatchesHeaderRepeatedItemsAndFooter()
        {
            var schema = OrderSchema();
            var matcher = new TableSchemaMatcher(Parse(
                "<table><tr><th>Item</th><th>Price</th></tr><tr><td>Pen</td><td>2</td></tr>" +
                "<tr><td>Ink</td><td>5</td></tr><tr><td colspan='2'>Total</td></tr></table>"));

            Assert.True(matcher.PerformMatching(schema));
            matcher.MatchingCache.ApplyPendingMatches();

            // one section instance an item row
            var sections = matcher.MatchingCache.TableSections;
            Assert.Equal(new[] { 1, 2 }, sections.Select(s => s.FirstRowIndex));
            Assert.Equal(new[] { 1, 2 }, sections.Select(s => s.LastRowIndex));
            Assert.All(sections, s => Assert.Equal("Items", s.Schema.Name));
            Assert.Same(sections[1], matcher.MatchingCache.GetRow(2).TableSection);
            Assert.Same(schema.Layout[2], matcher.MatchingCache.GetRow(3).Schema);
            Assert.Equal("Ink", matcher.MatchingCache.GetCell(2, 0).InnerText);
        }

        [Fact]
        public void HeaderWithOtherTextFailsAndNamesTheCell()
        {
            var matcher = new TableSchemaMatcher(Parse(
                "<table><tr><th>Item</th><th>Cost</th></tr><tr><td>Pen</td><td>2</td></tr><tr><td>Total</td></tr></table>"));

            Assert.False(matcher.PerformMatching(OrderSchema()));
            var failure = Assert.Single(matcher.MatchFailureDetails);
            Assert.Equal(0, failure.Row);
            Assert.Equal(1, failure.Column);
            Assert.Contains("'Price' not found", failure.Message);
        }

        // A cell spanning two rows, after a wide cell and at the row's end, stands in the next row at its own column.
        [Fact]
        public void ARowSpanningCellKeepsItsColumnInTheNextRow()
        {
            var cache = new TableMatchCache(Parse(
                "<table><tr><td colspan='2'>Order 7</td><td rowspan='2'>Paid</td></tr><tr><td>Pen</td><td>2</td></tr></table>"));

            Assert.Equal(new[] { "Pen", "2", "Paid" }, cache.GetRow(1).Cells.Select(c => c.InnerText));
        }

        [Fact]
        public void MissingRequiredSectionFailsAtTheFooter()
        {
            var matcher = new TableSchemaMatcher(Parse(
                "<table><tr><th>Item</th><th>Price</th></tr></table>"));

            Assert.False(matcher.PerformMatching(OrderSchema()));
            Assert.Contains(matcher.MatchFailureDetails, f => f.Message.Contains("more unmatched table schema"));
        }

        private sealed class RowlessTableElement : HtmlTableElement
        {
            protected override HtmlElementCollection GetRows() => new HtmlElementCollection();
        }

        // The page's flat match results (schema id, then the section's first and last row): a section that no
        // control of the table takes is stepped over whole.
        [Fact]
        public void AttachResultsStepsOverASectionNoControlTakes()
        {
            var schema = OrderSchema();
            var table = new global::RaltaRix.Adapters.Web.Controls.Table { Schema = schema };
            var results = new List<object> { schema.Layout[1].Id.ToString(), 1, 2 };
            var args = new object[] { new RowlessTableElement(), results, 0 };

            typeof(global::RaltaRix.Adapters.Web.Controls.Table).GetMethod("AttachResults",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(table, args);
            Assert.Equal(3, args[2]);
        }
    }
}
