using RaltaRix.Connectors.Citrix.ICAClient;
using Torrovio.RaltaRix.Citrix;
using Xunit;

namespace Torrovio.Tests
{
    public class CitrixConnectorTests
    {
        // A context's dialog dismissals are kept as a serialized list and read back from that string.
        [Fact]
        public void DismissalList_ReadsBackWhatItSerialized()
        {
            var list = new DismissalSpecificationList();
            list.Add(new DismissalSpecification { TitleText = "Security Warning", IgnoreCase = true, Keys = "{ENTER}" });
            list.Add(new DismissalSpecification { TitleText = "Session*", TitleMatchStyle = TextMatchStyle.Wildcard, Keys = "%Y" });

            var read = new DismissalSpecificationList(list.Serialize());

            Assert.Equal(2, read.Count);
            Assert.Equal("Security Warning", read[0].TitleText);
            Assert.True(read[0].IgnoreCase);
            Assert.Equal(TextMatchStyle.Wildcard, read[1].TitleMatchStyle);
            Assert.Equal("%Y", read[1].Keys);
        }

        // Connection types other than the two StoreFront ones make no ICA file and leave the reason empty.
        [Fact]
        public void CreateIcaFile_OtherConnectionType_FailsWithoutReason()
        {
            var data = new CitrixContextData { Name = "ctx", CitrixConnectionType = CitrixConnectionType.MetaFrame };
            var icaFile = new CitrixIcaFile(data, null);

            Assert.False(icaFile.CreateIcaFile("/app:Notepad"));
            Assert.Equal(string.Empty, icaFile.FailReason);
        }
    }
}
