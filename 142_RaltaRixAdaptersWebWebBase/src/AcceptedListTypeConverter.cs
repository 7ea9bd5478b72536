using System.ComponentModel;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Converts the lists of accepted domains and profiles for the property browser, as a collection it edits item by item.
    /// </summary>
    public class AcceptedListTypeConverter : CollectionConverter
    {
    }
}
