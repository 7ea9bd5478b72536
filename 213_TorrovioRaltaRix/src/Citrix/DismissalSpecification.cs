/*
 * A dialog dismissal rule: a window title to match, given as text, culture, match style and case
 * flag, plus a Keys string. The parameterless constructor leaves every property null or default,
 * so the values can be filled in one property at a time.
 */
namespace Torrovio.RaltaRix.Citrix
{
    public class DismissalSpecification
    {
        public DismissalSpecification() { }

        public DismissalSpecification(string titleText, CultureInfoData titleCulture, TextMatchStyle titleMatchStyle, bool ignoreCase, string keys)
        {
            TitleText = titleText;
            TitleCulture = titleCulture;
            TitleMatchStyle = titleMatchStyle;
            IgnoreCase = ignoreCase;
            Keys = keys;
        }

        public string TitleText { get; set; }
        public CultureInfoData TitleCulture { get; set; }
        public TextMatchStyle TitleMatchStyle { get; set; }
        public bool IgnoreCase { get; set; }
        public string Keys { get; set; }
    }
}
