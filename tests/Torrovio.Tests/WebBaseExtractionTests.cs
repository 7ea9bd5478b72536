using System;
using System.Linq;
using RaltaRix.Adapters.Web.WebBase.Controls;
using Xunit;

namespace Torrovio.Tests
{
    public class WebBaseExtractionTests
    {
        // A table extraction whose query is compiled as the extraction compiles its row query.
        private sealed class Orders : TableExtraction
        {
            public string Compile(string query) => CompileQuery(query);
        }

        private static Orders MakeOrders()
        {
            var orders = new Orders { Name = "Orders" };
            foreach (var (name, selector) in new[] { ("Item", "./tr/td[1]"), ("Price", "./tr/td[2]") })
                orders.Controls.Add(new TableColumnExtraction { Name = name, InitialXpathSelector = selector, Parent = orders });
            return orders;
        }

        [Fact]
        public void RowQueryOfTheQueryEditorSelectsTheRowsOfThePage()
        {
            // the intermediate code the query editor writes for: Item starts with "p" (any case) AND NOT Price > 3
            string xpath = MakeOrders().Compile("Item.InnerText.StartsWithIgnoreCase(\"p\") && (!(Price.InnerText > 3))");

            var page = new HtmlAgilityPack.HtmlDocument();
            page.LoadHtml("<table><tr><td>Pen</td><td>2</td></tr><tr><td>Pad</td><td>7</td></tr>" +
                          "<tr><td>Ink</td><td>1</td></tr><tr><td>pencil</td><td>3</td></tr></table>");
            var rows = page.DocumentNode.Element("table").SelectNodes("./tr[" + xpath + "]");

            Assert.Equal(new[] { "Pen", "pencil" }, rows.Select(row => row.Element("td").InnerText));
        }

        [Fact]
        public void QueryNamingNoColumnOfTheExtractionIsRefused()
        {
            var error = Assert.Throws<ArgumentException>(() => MakeOrders().Compile("Cost.InnerText.Equals(\"2\")"));
            Assert.Contains("Cost", error.Message);
            Assert.Equal(string.Empty, MakeOrders().Compile("  "));
        }
    }
}
