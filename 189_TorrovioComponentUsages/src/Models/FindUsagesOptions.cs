/*
 * Holds the options for a find-usages search: the component identity being searched, what kind of
 * search it is, and a header text.
 */
using RaltaRix.Design;

namespace Torrovio.Component.Usages.Models
{
    public class FindUsagesOptions
    {
        public ComponentIdentity ActiveSearchId { get; set; }

        public FindUsagesMode FindUsagesMode { get; set; }

        public string Header { get; set; }
    }

    public enum FindUsagesMode
    {
        Component,
        Asset,
        ServiceOrStatic
    }
}
