using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.WebBase;
using Xunit;

namespace Torrovio.Tests
{
    public class WebBaseTests
    {
        // The universal web adapter takes a page only when its host and path match one of the accepted domains.
        [Fact]
        public void AcceptedDomainsAdmitOnlyMatchingPages()
        {
            Assert.True(new AcceptedObjectList<AcceptedDomain>().IsObjectAccepted("http://any.org/page"));

            var accepted = new AcceptedObjectList<AcceptedDomain>
            {
                new AcceptedDomain { Mode = TextMatchMode.Wildcard, Domain = "shop.example.com/*" },
                new AcceptedDomain { Mode = TextMatchMode.Wildcard, Domain = "*.intranet.local/*" },
            };
            Assert.True(accepted.IsObjectAccepted("https://shop.example.com/cart?id=1"));
            Assert.True(accepted.IsObjectAccepted("http://hr.intranet.local/people"));
            Assert.False(accepted.IsObjectAccepted("https://example.org/cart"));
            Assert.False(accepted.IsObjectAccepted("not a url"));
        }
    }
}
