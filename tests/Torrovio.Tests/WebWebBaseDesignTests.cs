using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Design;
using RaltaRix.Adapters.Web.WebBase.MatchRules;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Remoting;
using Xunit;

namespace Torrovio.Tests
{
    public class WebWebBaseDesignTests
    {
        // A page as the browser reports it: its properties (all of them, and one by name).
        private static VirtualHtmlDocumentTarget Page(string title, params InspectionResult[] properties)
        {
            var native = new Mock<IVirtualHtmlDocument>();
            native.Setup(d => d.InspectProperties(ref It.Ref<ObjectUri>.IsAny, string.Empty, false)).Returns(properties);
            native.Setup(d => d.InspectProperties(ref It.Ref<ObjectUri>.IsAny, "title", true))
                  .Returns(new[] { new InspectionResult("string", "title", title, false) });
            var page = new VirtualHtmlDocumentTarget();
            page.Initialize(new IpcUri(1, 2, 3), new object[] { native.Object }, new Mock<global::RaltaRix.Adapters.Virtual.IVirtualControlContainer>().Object);
            return page;
        }

        // The match rule designer offers a page's property names (each once, blank ones left out); the property rule
        // picked reads its text from the page and then tells that page from another.
        [Fact]
        public void PropertyRuleIsPickedFromAPageAndCheckedAgainstPages()
        {
            VirtualHtmlDocumentTarget orders = Page("Orders",
                new InspectionResult("string", "title", "Orders", false),
                new InspectionResult("string", "url", "http://shop/orders", false),
                new InspectionResult("string", "title", "Orders", false),
                new InspectionResult("string", "", "x", false),
                new InspectionResult("string", "host", "shop", false));
            VirtualHtmlDocumentTarget invoices = Page("Invoices");

            Assert.Equal(new[] { "title", "url", "host" }, MatchRuleDesigner.GetKeys(orders, typeof(VirtualPropertyMatchRule)));

            var rule = new VirtualPropertyMatchRule("title") { Control = new Mock<IMatchControl>().Object };
            rule.Initialize(null, orders);
            Assert.Equal("Orders", rule.Text.Text);
            Assert.True(rule.IsMatch(orders));
            Assert.False(rule.IsMatch(invoices));
        }

        // Attribute rules need an element: a page offers no attribute to pick.
        [Fact]
        public void AttributeRuleOffersNoKeysOfAPage()
        {
            VirtualHtmlDocumentTarget orders = Page("Orders", new InspectionResult("string", "title", "Orders", false));
            Assert.Empty(MatchRuleDesigner.GetKeys(orders, typeof(VirtualAttributeMatchRule)));
        }

        // The events before of a control type: a null list opens on the adapter's events and stays null when the
        // adapter settings are kept; the events picked come back as a list.
        [Fact]
        public void EventListEditorOffersTheAdapterEventsAndReturnsThePick()
        {
            var model = new global::RaltaRix.Adapters.Design.Models.EventsConfigurationModel
            {
                ControlType = typeof(string),
                ControlTypeToEvents = new System.Collections.Generic.Dictionary<System.Type, string[]> { { typeof(string), new[] { "onfocus,onfocusin", "onblur" } } }
            };
            var context = new Mock<System.ComponentModel.ITypeDescriptorContext>();
            context.Setup(c => c.Instance).Returns(model);
            context.Setup(c => c.PropertyDescriptor).Returns(System.ComponentModel.TypeDescriptor.GetProperties(model)["EventsBefore"]);
            global::RaltaRix.Adapters.Design.Models.EventsSelectionConfigModel shown = null;
            string[] picked = null;
            var window = new Mock<global::RaltaRix.Adapters.Design.Service.IEventsSelectionWindowService>();
            window.Setup(w => w.ShowWindow(It.IsAny<global::RaltaRix.Adapters.Design.Models.EventsSelectionConfigModel>()))
                  .Returns((global::RaltaRix.Adapters.Design.Models.EventsSelectionConfigModel m) => { shown = m; return picked; });
            var provider = new Mock<System.IServiceProvider>();
            provider.Setup(p => p.GetService(typeof(global::RaltaRix.Adapters.Design.Service.IEventsSelectionWindowService))).Returns(window.Object);
            var editor = new HtmlEvent2ListEditor();

            Assert.Null(editor.EditValue(context.Object, provider.Object, null));
            Assert.True(shown.UseAdapterSettings);
            Assert.Null(shown.SelectedEvents);
            Assert.Equal(new[] { "onfocus", "onfocusin" }, shown.AdapterEvents);
            Assert.Contains("onclick", shown.AvailableEvents);

            picked = new[] { "onclick", "onchange" };
            var list = Assert.IsType<HtmlEvent2List>(editor.EditValue(context.Object, provider.Object, "onfocus"));
            Assert.False(shown.UseAdapterSettings);
            Assert.Equal(new[] { "onfocus" }, shown.SelectedEvents);
            Assert.Equal(new[] { HtmlEvent2.click, HtmlEvent2.change }, list.ToArray());
        }
    }
}
