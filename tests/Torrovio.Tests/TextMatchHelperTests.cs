using System.Globalization;
using RaltaRix.Adapters;
using Xunit;

namespace Torrovio.Tests
{
    public class TextMatchHelperTests
    {
        [Theory]
        [InlineData("Save File", "Save*", true)]
        [InlineData("Saved File", "Save", false)]
        [InlineData("Open the File", "the", true)]
        public void WildcardMatchesWholeWords(string text, string rule, bool expected)
        {
            Assert.Equal(expected, TextMatchHelper.IsMatch(TextMatchMode.Wildcard, text, rule, false, CultureInfo.InvariantCulture, false));
            Assert.Equal(!expected, TextMatchHelper.IsMatch(TextMatchMode.IsNotWildcard, text, rule, false, CultureInfo.InvariantCulture, false));
        }

        [Fact]
        public void BadRulesFailOrThrowAsAsked()
        {
            Assert.False(TextMatchHelper.IsMatch(TextMatchMode.Regex, "abc", "(", false, CultureInfo.InvariantCulture, false));
            Assert.ThrowsAny<System.ArgumentException>(() => TextMatchHelper.IsMatch(TextMatchMode.Regex, "abc", "(", false, CultureInfo.InvariantCulture, true));
            Assert.Throws<System.ArgumentException>(() => TextMatchHelper.CompileWildcard("a'b", false, true));
            Assert.False(TextMatchHelper.IsMatch(TextMatchMode.Simple, "abc", "", false, CultureInfo.InvariantCulture, true));
        }
    }
}
