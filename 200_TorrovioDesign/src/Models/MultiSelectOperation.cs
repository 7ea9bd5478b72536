/*
 * Operations after a multiselect. The Description attributes give the short labels Generate and
 * Interrogate, while None, the default, has no label.
 */
using System.ComponentModel;

namespace Torrovio.Design.Models
{
    /// <summary>The type of operation being performed after a multiselect case.</summary>
    public enum MultiSelectOperation
    {
        None = 0,

        [Description("Generate")]
        GenerateUnitTests,

        [Description("Interrogate")]
        Interrogate
    }
}
