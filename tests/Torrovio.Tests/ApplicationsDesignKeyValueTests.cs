using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Applications.Design.Editors;
using Xunit;

namespace Torrovio.Tests
{
    public class ApplicationsDesignKeyValueTests
    {
        [Fact]
        public void EditorGivesBackThePairsItWasGivenAsAJsonObject()
        {
            using (var form = new KeyValueEditorForm("{\"user\":\"ann\",\"retries\":3}"))
            {
                var items = JObject.Parse(form.KeyValueItems);

                Assert.Equal("ann", (string)items["user"]);
                Assert.Equal("3", (string)items["retries"]);
                Assert.Equal(2, items.Count);
            }
        }

        [Fact]
        public void ValueThatIsNoJsonObjectIsRefused()
        {
            Assert.ThrowsAny<JsonReaderException>(() => new KeyValueEditorForm("user=ann"));
        }
    }
}
